namespace Dazzle.Model {
    /// <summary>
    /// Intent of the user
    /// </summary>
    public enum UserIntent {
        /// <summary>
        /// ssumed the worst, simply refresh list
        /// </summary>
        Unknown,

        /// <summary>
        /// Refresh specific provider only
        /// Force network refresh
        /// </summary>
        Refresh,

        /// <summary>
        /// For agent switcher only, give first refself hint as to whether we are to perform a launch
        /// Will force cached only refresh
        /// </summary>
        Launch,

        /// <summary>
        /// Never used, used during ? , it can have either login or reconnect intent. If bulk login is disabled then it will be login intent
        /// Whereas if bulk login is enabled then it will be reconnect intent since it will launch second immediately without Cred.aspx page
        /// 
        /// </summary>
        Login,

        /// <summary>
        /// When trying to reconnect to app, there is a popup message Authentication is done you can now restart /reconnect/ or recover
        /// this comes into picture when you have clicked on inside "connection grid / active connections" or 
        /// clicked on Connections or Agent Health. 
        /// </summary>
        Reconnect,

        /// <summary>
        /// Going to use this to update ie. download of remote packages
        /// </summary>
        Background,

        /// <summary>
        /// Under Domestication and inside taskbardisplay, PreferencesDialogue_Load, 
        /// When silent refresh is done, state is set to Configure
        /// </summary>
        Configure,

        /// <summary>
        /// Triggered by silent subscribe, operation from command line
        /// </summary>
        Automation,

        /// <summary>
        /// Subscription Requested
        /// </summary>
        Subscribe,

        /// <summary>
        /// UnSubscription Requested
        /// </summary>
        UnSubscribe,

        /// <summary>
        /// Also rsetlogoff called
        /// </summary>
        Logoff,

        /// <summary>
        /// Toggle for indicating first time user
        /// eg. clicking on configure button or pinning desktop or subscribing to something 
        /// </summary>
        BackgroundRefreshFTU
    }
}
