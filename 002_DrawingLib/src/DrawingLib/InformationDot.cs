/*
 * Declares an internal DrawingLib class whose body holds no members at all.
 */
namespace DrawingLib
{
    class InformationDot
    {
    }
}
