namespace Autodesk.ZenlaTro.ExtensionMethods
{
    using System;
    
    /// <summary>
    /// This file contains functions that do not belong directly to one of the classes 
    /// defined in the sure db class
    /// </summary>
    public static class PnPExtensions
    {
        //handling conversions of nulls and DBNULL for .tostring function...
        /// <summary>
        /// Safes to string.
        /// </summary>
        /// <param name="objVal">The obj val.</param>
        /// <returns></returns>
        public static string SafeToString(this object objVal)
        {
            // null and DBNull both give an empty string.
            return SafeToString(objVal, String.Empty);
        }

        /// <summary>
        /// Safes to string.
        /// </summary>
        /// <param name="objVal">The obj val.</param>
        /// <param name="defaulVal">The defaul val.</param>
        /// <returns></returns>
        public static string SafeToString(this object objVal, string defaulVal)
        {
            // Database nulls get the default instead of DBNull's text. Any other value uses its
            // own ToString.
            if ((objVal == null) || (objVal is System.DBNull))
            {
                return defaulVal;
            }
            return objVal.ToString();
        }
    }
}
