using alroVel.IO;

namespace alroVel
{
    /// <summary>
    /// Snapshot of the stored (XML) state of an object, to tell whether it was edited since.
    /// </summary>
    public class dravivioEditFingerPrint
    {
        private readonly string state;

        public dravivioEditFingerPrint(object obj)
        {
            state = obj.SaveXmlToStringNoException();
        }

        public override bool Equals(object obj)
        {
            dravivioEditFingerPrint other = obj as dravivioEditFingerPrint;
            // A null state equals nothing, not even itself, so a snapshot that failed to save
            // always counts as edited.
            return other != null && state != null && state == other.state;
        }

        public override int GetHashCode()
        {
            return state == null ? 0 : state.GetHashCode();
        }
    }
}
