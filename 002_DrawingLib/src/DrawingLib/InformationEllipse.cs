/*
 * Declares an internal DrawingLib class with an empty body and no state.
 */
namespace DrawingLib
{
    class InformationEllipse
    {
    }
}
