namespace Selroto.Mse.Profile.Model
{
    /// <summary>
    /// This event will be dispatched when a property is changed
    /// </summary>
    internal delegate void StringEventHandler(string type);

}
