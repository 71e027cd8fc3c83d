/*
 * Declares an empty public class with no fields, methods or behavior.
 */
namespace DJDesk.CommonLib
{
    public class LibraryMarker
    {
    }
}
