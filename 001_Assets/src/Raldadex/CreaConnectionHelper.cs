using System;

namespace Raldadex
{
    // Tells the game when the server stops answering and when it answers again.
    public static class CreaConnectionHelper
    {
        public static event Action BadConnectionOccured;
        public static event Action BadConnectionImproved;

        private static bool _isConnectionBad;

        public static void ReportAnswer(bool answered)
        {
            if (_isConnectionBad != answered)
                return;

            _isConnectionBad = !answered;

            Action handler = answered ? BadConnectionImproved : BadConnectionOccured;
            if (handler != null)
                handler();
        }
    }
}
