/*
 * Declares an internal class in DrawingLib that carries no members or behaviour.
 */
namespace DrawingLib
{
    class InformationLine
    {
    }
}
