/*
 * Pairs one grid cell's line pieces with its data, and each new cell starts with empty ones.
 */
namespace RalsaNo
{
    public class ResearchGraphNode
    {
        public ResearchGraphConnectionsNode connections;
        public ResearchGraphDataNode dataNode;
        public ResearchGraphNode()
        {
            connections = new ResearchGraphConnectionsNode();
            dataNode = new ResearchGraphDataNode();
        }
    }
}
