namespace Dazzle.Model {
    /// <summary>
    /// No explicit values, so reordering members changes any stored numbers.
    /// </summary>
    public enum StoreType {
        Unknown,
        None, 
        Legacy, 
        Web,
        AppConfigDummyStore,  // dummy storeurl we add to satisfy App-V client binding requirement
        Store_SF
    }
}
