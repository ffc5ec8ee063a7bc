/*
 * Turns segment host addresses into segment URLs and fixes one of them as current by index.
 * CurrentId must be a valid index into the list, and -1 passed to the indexer stands for the
 * current segment.
 */
namespace Assets.Model.Base.Common.Settings
{
    using System.Collections.Generic;
    using System.Linq;

    public class ServerSegmentSettings
    {
        private readonly List<string> _segmentUrls;

        public readonly int CurrentId;
        public readonly string CurrentUrl;

        public ServerSegmentSettings(IEnumerable<string> segmentAddresses, int currentSegmentId)
        {
            _segmentUrls = segmentAddresses.Select(a => AddressToUrl(a)).ToList();
            CurrentId = currentSegmentId;
            CurrentUrl = _segmentUrls[CurrentId];
        }

        public int Count
        {
            get { return _segmentUrls.Count; }
        }

        public string this[int segmentId]
        {
            get { return segmentId == -1 ? CurrentUrl : _segmentUrls[segmentId]; }
        }

        public static string AddressToUrl(string address)
        {
            return "http://" + address + "/segment.ashx";
        }
    }
}
