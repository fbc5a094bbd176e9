using System;
using System.Runtime.InteropServices;
using System.Text;
namespace ManagedCA.Utils
{
    /// <summary>
    /// P/Invoke declarations for the msi.dll product and component queries used by setup code.
    /// </summary>
    internal class MSINativeAPI
    {
        #region Enumerations
        /// <summary>
        /// The MSINATIVEAPI::INSTALLSTATE enumeration
        /// Indicates the installation state of the product or component.
        /// </summary>
        public enum INSTALLSTATE
        {
            /// <summary>
            /// Component disabled
            /// The MsiUseFeature and MsiUseFeatureEx functions return INSTALLSTATE_NOTUSED
            /// if the specified component is disabled.
            /// </summary>
            INSTALLSTATE_NOTUSED = -7,

            /// <summary>
            /// Configuration data corrupt
            /// The MsiGetProductInfo, MsiGetProductInfoEx, and MsiGetFeatureUsage functions
            /// return INSTALLSTATE_BADCONFIG if the configuration data or installation is corrupt.
            /// The caller should instruct the user to perform a repair.
            /// </summary>
            INSTALLSTATE_BADCONFIG = -6,

            /// <summary>
            /// Installation suspended or in progress
            /// The MsiGetProductInfo, MsiGetProductInfoEx, and MsiGetFeatureUsage functions
            /// return INSTALLSTATE_INCOMPLETE if an installation is suspended or in progress.
            /// </summary>
            INSTALLSTATE_INCOMPLETE = -5,

            /// <summary>
            /// Run from source, source is unavailable
            /// The MsiGetProductInfo, MsiGetProductInfoEx, and MsiGetFeatureUsage functions
            /// return INSTALLSTATE_SOURCEABSENT if the source for the installation is not available.
            /// </summary>
            INSTALLSTATE_SOURCEABSENT = -4,

            /// <summary>
            /// Return buffer overflow
            /// The MsiGetComponentPath, MsiGetComponentPathEx, MsiGetFeatureUsage, MsiGetFeatureValidStates,
            /// MsiGetFileVersion, MsiGetProductCode, MsiGetProductInfo, and MsiGetProductInfoEx
            /// functions return INSTALLSTATE_MOREDATA if the buffer indicated by puiSize or pcchValue is too small.
            /// </summary>
            INSTALLSTATE_MOREDATA = -3,

            /// <summary>
            /// Invalid argument
            ///  The functions return INSTALLSTATE_INVALIDARG if one of the arguments does not make sense.
            ///  This is generally due to an invalid product name, feature name, or property.
            /// </summary>
            INSTALLSTATE_INVALIDARG = -2,

            /// <summary>
            /// Unrecognized product or feature
            /// The functions return INSTALLSTATE_UNKNOWN if the product code or feature name is not registered.
            /// </summary>
            INSTALLSTATE_UNKNOWN = -1,

            /// <summary>
            /// Broken
            /// An unrecoverable error occurred during installation.
            ///  The caller should instruct the user to perform a repair.
            /// </summary>
            INSTALLSTATE_BROKEN = 0,

            /// <summary>
            /// Advertised feature
            /// The feature is advertised (installation on demand), not installed.
            /// </summary>
            INSTALLSTATE_ADVERTISED = 1,

            /// <summary>
            /// Component being removed (action state, not settable)
            /// </summary>
            INSTALLSTATE_REMOVED = 1,

            /// <summary>
            /// Uninstalled (or action state absent but clients remain)
            ///The feature is not installed.If used as an action state, the feature is being removed
            /// </summary>
            INSTALLSTATE_ABSENT = 2,

            /// <summary>
            /// Installed on local drive
            /// The feature is installed on the local drive.
            /// </summary>
            INSTALLSTATE_LOCAL = 3,

            /// <summary>
            /// Run from source, CD or net
            /// The feature should be installed to run from the network.
            /// If used as an action state, the feature will be reinstalled if the setting was previously
            /// INSTALLSTATE_LOCAL, INSTALLSTATE_DEFAULT, or INSTALLSTATE_SOURCE.
            /// </summary>
            INSTALLSTATE_SOURCE = 4,

            /// <summary>
            /// Use default, local or source
            /// The MsiGetFeatureUsage function returns INSTALLSTATE_DEFAULT if the specified feature
            /// is installed to use local by default.
            /// </summary>
            INSTALLSTATE_DEFAULT = 5,
        }
        #endregion


        #region DllImports
        /// <summary>
        /// The <c>MsiQueryProductState()</c>  function returns the installed state for a product.
        /// </summary>
        /// <param name="szProduct">String that contains the product code for the product.</param>
        /// <returns>
        ///Returns one of the following values.
        ///INSTALLSTATE_ABSENT, INSTALLSTATE_ADVERTISED, INSTALLSTATE_BADCONFIG, INSTALLSTATE_DEFAULT,
        ///INSTALLSTATE_INCOMPLETE, INSTALLSTATE_INVALIDARG, INSTALLSTATE_LOCAL, INSTALLSTATE_SOURCE,
        ///INSTALLSTATE_SOURCEABSENT, INSTALLSTATE_UNKNOWN 
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiQueryProductState")]
        public static extern MSINativeAPI.INSTALLSTATE MsiQueryProductState(string szProduct);

        /// <summary>
        /// Returns the full path of an installed component for the current user.
        /// </summary>
        /// <param name="szProduct">Either the package GUID or a handle</param>
        /// <param name="szComponent">Component GUID used to find the path</param>
        /// <param name="lpPathBuf">Buffer that receives the path.</param>
        /// <param name="pcchBuf">
        /// <para>On input, pcchBuf is a pointer to a variable that specifies the size, in characters, </para> 
        /// <para>of the buffer pointed to by lpPathBuf. On success, the buffer pointed to by pcchBuf contains</para> 
        /// <para>the path of the component. On output, pcchBuf is a pointer to the number of characters </para> 
        /// <para>written to the buffer pointed to by lpPathBuf. It does not count the terminating null character. </para>
        /// </param>
        /// 
        /// <returns>Returns one of the following values.</returns>
        /// <remarks><c>INSTALLSTATE_SOURCE</c> when running program from a source.</remarks>
        /// <remarks><c>INSTALLSTATE_LOCAL</c> when running program from a local disk.</remarks>
        /// <remarks>
        /// <c>INSTALLSTATE_INVALIDARG</c> An invalid parameter was passed to the function. 
        /// </remarks>
        /// <remarks>
        /// <c>INSTALLSTATE_MOREDATA</c> The buffer indicated by pcchBuf is too small.
        /// Retry with the correct size buffer. 
        /// </remarks>
        /// <remarks>
        /// <c>INSTALLSTATE_UNKNOWN</c>  Either the component is not in use, or the caller is running in the 
        /// system context, or the component is a global component.
        /// </remarks>
        [DllImport("msi.dll", EntryPoint = "MsiGetComponentPath", CharSet=CharSet.Unicode)]
        public static extern MSINativeAPI.INSTALLSTATE MsiGetComponentPath(string szProduct, string szComponent, [Out] StringBuilder lpPathBuf, ref UInt32 pcchBuf);

        /// <summary>
        /// Returns a Win32 error code, not an INSTALLSTATE. len is the buffer size in characters on
        /// input and the written length on output. No CharSet is given, so strings marshal as ANSI
        /// and the ANSI entry point is bound. When the buffer is too small, the call reports more
        /// data and sets len to the needed length without the terminating null, so a retry needs
        /// len + 1.
        /// </summary>
        [DllImport("msi.dll", EntryPoint = "MsiGetProductInfo")]
        public static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);
        #endregion
    }
}
