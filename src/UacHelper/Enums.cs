/*
 * Mirrors of Windows token enums; TOKEN_ELEVATION_TYPE starts at 1 to match the native values,
 * while SECURITY_IMPERSONATION_LEVEL starts at 0.
 */
namespace UacHelper
{
    #region Enums

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    #endregion
}
