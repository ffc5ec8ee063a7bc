/*
 * Turns segment server addresses into URLs and fixes which one is current when the object is
 * built.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Common.Settings
{
    public class ServerSegmentSettings
    {
        public readonly int CurrentId;
        public readonly string CurrentUrl;

        private readonly List<string> _segmentUrls;

        public ServerSegmentSettings(IEnumerable<string> segmentAddresses, int currentSegmentId)
        {
            _segmentUrls = segmentAddresses.Select(AddressToUrl).ToList();
            CurrentId = currentSegmentId;
            CurrentUrl = _segmentUrls[CurrentId];
        }

        public int Count { get { return _segmentUrls.Count; } }
        /// <summary>
        /// An id of -1 means the current segment; any other id is a list position.
        /// </summary>
        public string this[int segmentId] { get { return segmentId == -1 ? CurrentUrl : _segmentUrls[segmentId]; } }

        public static string AddressToUrl(string address)
        {
            return string.Concat("http://", address, "/segment.ashx");
        }
    }
}
