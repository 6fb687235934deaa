/*
 * Holds the BETA string that MobileHR.Data.TestConstants uses as the mask for the second half of
 * its secret key.
 */
using System;

namespace MobileHR.Data2
{
    class TestConstants
    {
        public static String BETA = "BETAPLACEHOLDER000000000";
    }
}
