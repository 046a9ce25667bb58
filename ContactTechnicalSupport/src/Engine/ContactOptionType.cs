namespace IXVEVO.SupportAssistant.Engine.Contact
{
    /// <summary>The contact option names the assistant's contact options carry.</summary>
    public static class ContactOptionType
    {
        public const string CHAT = "Chat";
        public const string CALL_WITH_DATA = "CallWithData";
        public const string CALL_ME = "CallMe";
        public const string PHONE = "Phone";
        public const string SERVICE_CENTER_LOCATOR = "ServiceCenterLocator";
    }
}
