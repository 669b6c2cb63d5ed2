/*
 * Declares an internal class in DrawingLib with no fields, methods or state.
 */
namespace DrawingLib
{
    class InformationCircle
    {
    }
}
