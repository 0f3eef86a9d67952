using Autodesk.Revit.DB;
using AirFlow;
using Xunit;

namespace Tests
{
    public class Command7Tests
    {
        [Fact]
        public void EndUpPutsTheLowerPointFirst()
        {
            XYZ low = new XYZ(0, 0, 1), high = new XYZ(0, 0, 2);
            Assert.Same(low, Command7.EndUp(high, low)[0]);
            Assert.Same(low, Command7.EndUp(low, high)[0]);
        }
    }
}
