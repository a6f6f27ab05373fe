/*
 * Records which line pieces cross one grid cell and which of them are active. Connection numbers
 * index the node view's connector sprites. Both sets only grow, so a piece once set active stays
 * active whatever later calls pass.
 */
using System.Collections.Generic;

namespace RalsaNo
{
    public class ResearchGraphConnectionsNode
    {
        public const int TopToBottom = 0;
        public const int LeftToRight = 1;
        public const int LeftToTop = 2;
        public const int LeftToBot = 3;
        public const int TopToRight = 4;
        public const int BotToRight = 5;
        public const int AnythingToRight = 6;
        public IEnumerable<int> Connections => connections;
        private HashSet<int> connections = new HashSet<int>();
        private HashSet<int> activeConnections = new HashSet<int>();

        public void SetConnection(int connectionNum, bool active)
        {
            connections.Add(connectionNum);
            if (active)
            {
                activeConnections.Add(connectionNum);
            }
        }

        public bool IsConnectionActive(int connectionNum)
        {
            return activeConnections.Contains(connectionNum);
        }
    }
}
