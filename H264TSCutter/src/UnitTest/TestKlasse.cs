/*
 * Provides an empty static test entry point that runs nothing.
 */
using TransportPacket;

namespace H264TS_Cutter.UnitTest
{
  class TestKlasse
  {
    public static void runTests()
    {

    }
  }
}
