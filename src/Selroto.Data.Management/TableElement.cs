/*
 * An empty common base, so columns and constraints can share one list.
 */
namespace Selroto.Data.Management
{
    public class TableElement
    {
    }
}
