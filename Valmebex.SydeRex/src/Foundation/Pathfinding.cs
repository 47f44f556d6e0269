/*
 * Holds the state for a search between two logger ids: open, closed and path lists of PathNode,
 * plus root and goal nodes. The constructor leaves the open list holding just the root, at cost
 * zero.
 */
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.MVVM;
using System.Collections.Generic;

namespace Valmebex.SydeRex.Foundation
{
    class Pathfinding
    {
        List<PathNode> OpenList;
        List<PathNode> ClosedList;
        List<PathNode> PathList;
        public List<int> LoggerList;

        PathNode Path;
        PathNode current;
        PathNode Goal;
        PathNode Root;
        PathNode OpenListIterator;
        PathNode ClosedListIterator;

        public Pathfinding(int start, int goal)
        {
            Root = new PathNode();
            Goal = new PathNode();
            Path = new PathNode();
            current = new PathNode();

            OpenList = new List<PathNode>();
            ClosedList = new List<PathNode>();
            PathList = new List<PathNode>();
            LoggerList = new List<int>();

            Root.Logger = start;
            // The root gets a non-null parent with logger -1 and cost 0 instead of null.
            Root.parent = new PathNode() { Logger = -1, totalCost = 0 };
            Goal.Logger = goal;
            Root.totalCost = 0;
            // Putting the root on the open list makes it the only candidate before any expansion.
            OpenList.Add(Root);
        }
    }

    /// <summary>
    /// Nodes chain back toward the start through their parent links. Each node carries the cost
    /// gathered along that chain.
    /// </summary>
    public class PathNode
    {
        //Logger id
        public int Logger;
        //parent node
        public PathNode parent;

  
        //path cost
        public double totalCost;
    }

}
