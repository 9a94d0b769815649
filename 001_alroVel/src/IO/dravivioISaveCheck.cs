using System;

namespace alroVel.IO
{
    /// <summary>
    /// Requires a readable and writable check hash string on the implementing object.
    /// </summary>
    interface dravivioISaveCheck
    {
        String CheckHash
        {
            get;
            set;
        }
    }
}
