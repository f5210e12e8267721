/// <summary>
/// The native half of Module1: the functions of the native GH client library that the wrapper
/// calls (AssignAik, ToGuid, GetFieldGuid, GetColumnName, ...) come from that library.
/// </summary>
internal partial class Module1 : Selroto.GH.Connection.Native.NativeFunctions
{
}
