using System;
using System.Windows.Forms;
using System.Security.Permissions; // for license stuff
using System.Security;
using System.ComponentModel;

namespace EVTARIX.CommonLib
{
    // A key is the full name of the licensed type followed by the product
    // id "02" and a code; a demo key adds 12 characters to the type name,
    // a full key adds 17.
    public class CLicenseProvider : LicenseProvider
    {
        private const int DEMO_KEY_LEN = 12;
        private const int FULL_KEY_LEN = 17;
        private const string Z_ARCH_PROD_ID_STR = "02";

        #region Administrative
		public CLicenseProvider() : base()
		{
		}
        #endregion
        #region IsKeyValid
        // Return FALSE if key is bad
		// =========
		// IsKeyValid
		// =========
        protected virtual bool IsKeyValid(string key, Type type)
        {
            // Verify key format: type name, product id, then a demo or full code
            if (key != null)
            {
                // The product id counts toward the added length. For a type named "A.B", a demo
                // key is "A.B02" plus 10 more characters, 15 in all, and a full key has 20.
                if (key.StartsWith(type.FullName + Z_ARCH_PROD_ID_STR) &&
                    ((key.Length == type.FullName.Length + DEMO_KEY_LEN)  ||
                        (key.Length == type.FullName.Length + FULL_KEY_LEN)) )
                {
                    return true;
                }
            }
            // A null key, a wrong prefix or any other length is rejected.
            return false;
        }
        #endregion
        #region GetLicense
		// =========
		// GetLicense
		// =========
		// No license object is issued; callers always receive null.
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
            CZArchLicense lic = null;
            return lic;
		}
		#endregion
        #region CZArchLicense
		/// <summary>
		/// CZArchLicense defines the license.
		/// </summary>

		public class CZArchLicense : License
		{
			CLicenseProvider owner;
			string key;
            Type t = null;

			// ========================
			// CZArchLicense.CZArchLicense
			// ========================
			public CZArchLicense(CLicenseProvider owner, string key)
			{
				this.owner = owner;
				this.key = key;
            }

            public override string LicenseKey
            {
                get
                {
                    return key;
                }
			}
            /// <summary>
            /// Must be set before IsDemo is read, which measures the key from the end of this
            /// type's name.
            /// </summary>
            public Type type { set { t = value; } }
            public bool IsDemo
            {
                get {
                    // True only when exactly DEMO_KEY_LEN characters follow the type name. A full
                    // key leaves FULL_KEY_LEN.
                    return (key.Substring(t.FullName.Length).Length == DEMO_KEY_LEN);
                }
            }

			// ========================
			// CZArchLicense.Dispose
			// ========================
			public override void Dispose()
			{
			}
		}
        #endregion 
    }
}
