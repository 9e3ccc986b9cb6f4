using System;
using Synonor.Drademex.Standardize.Licensing;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest.Standardize.Licensing
{
    [TestClass]
    public class LicenseManagerTests
    {
        [TestMethod]
        public void LicenseManagerRefusesWithoutTheLicensingLibrary()
        {
            // No licensing library and no licence file ship, so the manager cannot be created.
            Assert.ThrowsExactly<DllNotFoundException>(() => new LicenseManager());
        }
    }
}
