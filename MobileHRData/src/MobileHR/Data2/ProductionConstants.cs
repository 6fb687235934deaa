/*
 * Holds one public, assignable static string, BETA.
 */
using System;

namespace MobileHR.Data2
{
    class ProductionConstants
    {
        public static String BETA = "BETAPLACEHOLDER000000000";
    }
}
