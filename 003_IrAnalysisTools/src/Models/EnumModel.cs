/*
 * Declares EnumModel, an internal class with no members.
 */
namespace IrAnalysisTools.Models
{
    class EnumModel
    {
    }
}
