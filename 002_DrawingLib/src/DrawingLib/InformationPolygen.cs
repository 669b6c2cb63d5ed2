/*
 * Declares an internal DrawingLib class, InformationPolygen, whose body is empty.
 */
namespace DrawingLib
{
    class InformationPolygen
    {
    }
}
