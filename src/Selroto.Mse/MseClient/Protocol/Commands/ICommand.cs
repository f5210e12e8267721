namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// The interface implemented by commands.
    /// It represents an object which can create a request message,
    /// and handle on the possible response message
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// An ID to identify the command when its  response arrives
        /// </summary>
        string CommandId { get; set; }
        
        /// <summary>
        /// If true. this command will not bring up error/warning
        /// dialogs if it receives an error or warning message
        /// </summary>
        bool IgnoreError { get; }

        /// <summary>
        /// Converts the command object into a message which can be sent by plaintalk
        /// </summary>
        PlainTalkMessage ToPepTalk();

        /// <summary>
        /// Handles the response message to the request
        /// </summary>
        void HandleResponse(PlainTalkMessage msg);
    }

    /// <summary>
    /// Base interface for commands working on an item on the server
    /// </summary>
    public interface IPathCommand : ICommand
    {
        /// <summary>
        /// The path of the item on the server this command works on
        /// </summary>
        string Path { get; }
    }

    
}
