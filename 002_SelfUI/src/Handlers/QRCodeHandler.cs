using System;
using System.Drawing;

namespace SelfUI.Handlers
{
    public static class QRCodeHandler
    {
        public static Bitmap ReturnURLIcon() => throw new NotImplementedException("Print sheets");
    }
}
