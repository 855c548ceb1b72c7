/*
 * Contract for objects that can be closed and can report whether they are open.
 */
namespace FlatDatabase
{
    public interface IOpenClose
    {
        void Close();

        bool IsOpen { get; }

    }
}
