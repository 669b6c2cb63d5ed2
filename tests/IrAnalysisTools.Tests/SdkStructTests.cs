/*
 * Checks that SDK_SHAPE_UNION marshals to 32 bytes and that a value written through stBox reads
 * back.
 */
using System.Runtime.InteropServices;
using IrAnalysisTools.Helpers;
using Xunit;

namespace IrAnalysisTools.Tests
{
    public class SdkStructTests
    {
        [Fact]
        public void ShapeUnionLoadsAndSpansThirtyTwoBytes()
        {
            var union = new SDK_SHAPE_UNION();
            union.stBox.usWidth = 7;

            // Marshal.SizeOf gives the unmanaged layout size.
            Assert.Equal(32, Marshal.SizeOf<SDK_SHAPE_UNION>());
            Assert.Equal(7, union.stBox.usWidth);
        }
    }
}
