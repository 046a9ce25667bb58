namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Evaluates the return value of WinVerifyTrust.
    /// If the return value is equal to ERROR_SUCCESS (0), the file and signature satisfy the verification requirements asserted.
    /// If the function returns a non-zero value, the Wintrust.dll returns an HRESULT (COM error) code that indicates why the verification request failed.
    /// A non-zero value is also an indication that the state data is not closed, and the caller must set the dwStateAction member to WTD_STATEACTION_CLOSE and call the function again to close the state data and free resources associated with the encapsulated policy provider.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        /// <summary>
        /// Only this value means the file is trusted. Any other result, including codes not named
        /// here, should be treated as a failure.
        /// </summary>
        Success = 0,                        // 0x00000000
        /// <summary>
        /// These codes have the high bit set, so the enum is based on uint; an int result from
        /// WinVerifyTrust must be cast unchecked to compare against them.
        /// </summary>
        ProviderUnknown = 0x800B0001,       // The trust provider is not recognized on this system.
        ActionUnknown = 0x800B0002,         // The trust provider does not support the specified action.  
        SubjectFormUnknown = 0x800B0003,    // The trust provider does not support the form specified for the subject.
        SubjectNotTrusted = 0x800B0004,     // The subject failed the specified verification action.
        ErrorWithWinTrust = 0x800B0100
    }
}
