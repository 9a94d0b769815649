using System;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Tacx
{
    /// <summary>
    /// The Tacx products (of their licensed route files) the user has a licence of, as the licence server knows them.
    /// </summary>
    public class dravivioTacxLicencesManager : dravivioSynchronizationObject
    {
        private readonly dravivioUser user;
        private string[] products = new string[0];

        public dravivioTacxLicencesManager(dravivioUser user)
        {
            this.user = user;
        }

        public bool HasLicence(string product)
        {
            return products.Contains(product);
        }

        public void Update(string[] licensedProducts)
        {
            products = licensedProducts ?? new string[0];
        }

        /// <summary>
        /// Gives the licence code of the product to the licence server; the product is licensed when the server
        /// takes the code. Throws when the server cannot be asked.
        /// </summary>
        public async Task<dravivioApiOperationPostTacxLicenceResult> AddLicence(string product, string serialKey)
        {
            var op = new dravivioApiOperationPostTacxLicence(user, product, serialKey);
            await op.Start();
            op.ThrowExceptionIfError();
            if (op.Result.IsSuccess)
                products = products.Concat(new[] { product }).Distinct().ToArray();
            return op.Result;
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioApiOperationSynchronizer<string[]>(this, () => new dravivioApiOperationGetTacxLicences(user), Update);
        }
    }
}
