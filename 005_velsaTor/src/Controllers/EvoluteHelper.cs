using System;

namespace velsaTor.Controllers
{
    public class EvoluteHelper : IDisposable
    {
        public EvoluteHelper() { throw new NotImplementedException("issue 8: receipt printers and the Evolute Falcon"); }
        public void EvolutePrintImage() { throw new NotImplementedException("issue 8: receipt printers and the Evolute Falcon"); }
        public string EvolutePrintData(string text) { throw new NotImplementedException("issue 8: receipt printers and the Evolute Falcon"); }
        public void Dispose() { }
    }
}
