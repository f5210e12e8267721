namespace Selroto.Mse.Profile.Model
{
    /// <summary>
    /// This event will be dispatched when a property is changed
    /// </summary>
    internal delegate void StringEventHandler(string type);
    
    /// <summary>
    /// This event will be dispatched when a property is changed
    /// </summary>
    /// <param name="model">The object whose property is changed</param>
    /// <param name="type">The property that is changed</param>
    public delegate void VizOrVideoHandlerChangedEventHandler(ChannelModel model, string type);
}
