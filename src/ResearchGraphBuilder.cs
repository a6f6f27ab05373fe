/*
 * Lays the unlocked part of the research tree out on a 2D grid of cells for display. RecreateGraph
 * first sorts every non-hidden research into locked and unlocked sets. It then sizes the grid to
 * the unlocked entries' positions, puts each research into its cell and routes a line from each
 * prerequisite into it. Unlock state comes from the research types and completion state from
 * ResearchManager.Instance. Nodes reflects both as they were at the last RecreateGraph call.
 */
using Infrastructure;

using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class ResearchGraphBuilder
    {
        // -------------------- settings
        public ResearchGraphNode[,] Nodes { get; protected set; }

        // -------------------- data
        private HashSet<ResearchType> unlockedResearch = new HashSet<ResearchType>();
        /// <summary>
        /// Together with unlockedResearch, this memoizes IterateResearchLock, so each research is
        /// evaluated once per RecreateGraph.
        /// </summary>
        private HashSet<ResearchType> lockedResearch = new HashSet<ResearchType>();
        private GridPosition size;

        // -------------------- API
        public ResearchGraphBuilder()
        {
            RecreateGraph();
        }

        public void RecreateGraph()
        {
            unlockedResearch = new HashSet<ResearchType>();
            lockedResearch = new HashSet<ResearchType>();
            foreach (var research in ResearchType.AllNonHidden)
            {
                IterateResearchLock(research);
            }
            // Every prerequisite of an unlocked research is itself unlocked, so positioned
            // prerequisite cells reached while routing lines lie inside this grid.
            CreateEmptyNodes(unlockedResearch);

            foreach (var research in unlockedResearch)
            {
                if (research.Position == null)
                {
                    continue;
                }

                var slab = Nodes[research.Position.x, research.Position.y];
                slab.dataNode.research = research;

                if (research.Prereqs.Count > 0)
                {
                    CreateIncomingConnection(research);
                }
            }
        }
        
        // -------------------- Misc
        private bool IterateResearchLock(ResearchType research)
        {
            //was this research already unlocked in previous iterations?
            if (unlockedResearch.Contains(research))
            {
                return false;
            }

            //was this research already locked in previous iterations?
            if (lockedResearch.Contains(research))
            {
                return true;
            }

            //is this research locked?
            if (research.IsUnlocked == false)
            {
                lockedResearch.Add(research);
                return true;
            }

            // A research counts as unlocked only if its own flag is set and every prerequisite,
            // checked recursively, is unlocked. One locked prerequisite anywhere up the chain
            // locks it. The method returns true for locked.
            foreach (var prereq in research.Prereqs)
            {
                bool locked = IterateResearchLock(prereq);
                if (locked)
                {
                    lockedResearch.Add(research);
                    return true;
                }
            }

            unlockedResearch.Add(research);
            return false;
        }

        private void CreateEmptyNodes(HashSet<ResearchType> unlockedResearch)
        {
            int sizeX = 0;
            int sizeY = 0;
            foreach (var research in unlockedResearch)
            {
                if (research.Position == null)
                {
                    continue;
                }

                // Each size is the largest position plus one, so unlocked positions (2,0) and
                // (4,3) give a 5 by 4 grid. An empty set gives 0 by 0.
                if (research.Position.x + 1 > sizeX)
                {
                    sizeX = research.Position.x + 1;
                }
                if (research.Position.y + 1 > sizeY)
                {
                    sizeY = research.Position.y + 1;
                }
            }
            this.size = new GridPosition(sizeX, sizeY);
            Nodes = new ResearchGraphNode[size.x, size.y];
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    Nodes[x, y] = new ResearchGraphNode();
                }
            }
        }

        private void CreateIncomingConnection(ResearchType research)
        {
            foreach (var prereq in research.Prereqs)
            {
                var prereqPosition = prereq.Position;
                var researchPosition = research.Position;
                // Line pieces for this edge are marked active when the prerequisite is complete.
                bool active = ResearchManager.Instance.IsResearchComplete(prereq);
                if (prereqPosition == null)
                {
                    Utils.LogException($"Parent {prereq.Key} of {research.Key} doesn't have position");
                    continue;
                }
                // Lines are routed only leftward, so a prerequisite must sit in an earlier column.
                if (prereqPosition.x >= researchPosition.x)
                {
                    Utils.LogException($"Parent {prereq.Key} of {research.Key} doesn't have lower x ({prereqPosition.x} vs {researchPosition.x})");
                    continue;
                }
                // Take a prerequisite at (1,0) and a research at (4,2). Cells (3,2) and (2,2) get
                // horizontal LeftToRight pieces and the loop stops at x = 1. Then (1,2) gets
                // TopToRight, (1,1) gets TopToBottom, and (1,0), the prerequisite's own cell, gets
                // LeftToBot.
                int x = researchPosition.x - 1;
                int y = researchPosition.y;
                while (x > prereqPosition.x)
                {
                    var node = Nodes[x, y];
                    node.dataNode.isHorizontalConnection = true;
                    // OR keeps a shared horizontal cell active once any line through it is active.
                    node.dataNode.isHorizontalActive |= active;
                    node.connections.SetConnection(ResearchGraphConnectionsNode.LeftToRight, active);
                    x--;
                }

                // After the loop, x always equals the prerequisite's column, so any bend is drawn
                // in that column.
                if (y == prereqPosition.y)
                {
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.LeftToRight, active);
                }
                else if (y > prereqPosition.y)
                {
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.TopToRight, active);
                    y--;
                    while (y > prereqPosition.y)
                    {
                        Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.TopToBottom, active);
                        y--;
                    }
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.LeftToBot, active);
                }
                else if (y < prereqPosition.y)
                {
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.BotToRight, active);
                    y++;
                    while (y < prereqPosition.y)
                    {
                        Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.TopToBottom, active);
                        y++;
                    }
                    Nodes[x, y].connections.SetConnection(ResearchGraphConnectionsNode.LeftToTop, active);
                }
            }
        }
    }
}
