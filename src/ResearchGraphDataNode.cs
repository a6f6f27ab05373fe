/*
 * Holds a cell's research, if any, and its horizontal line flags.
 */
namespace RalsaNo
{
    public class ResearchGraphDataNode
    {
        public ResearchType research;
        public bool isHorizontalConnection;
        public bool isHorizontalActive;
    }
}
