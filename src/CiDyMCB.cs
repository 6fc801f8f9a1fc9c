using UnityEngine;
using System.Collections.Generic;
using System.Linq;


    ///<summary>
    ///Minimal cycle basis of the planar road graph, on x and z.
    ///The lowest-leftmost vertex is taken first; the walk leaves it clockwise-most and then keeps
    ///turning counter-clockwise-most until it comes back (a cycle) or runs into a dead end
    ///(a filament), which is peeled off. The graph's own adjacency is not changed: the work is done
    ///on a copy of it.
    ///</summary>
    public static class CiDyMCB
    {
        ///<summary>
        ///Returns the minimal cycles, each a ring of the graph's nodes in counter-clockwise order
        ///(seen from above, x right and z up), first node not repeated
        ///</summary>
        ///<param name="filaments">Receives the tree-like parts: dead ends and bridges, each a path</param>
        public static List<List<CiDyNode>> ExtractCells(List<CiDyNode> graph, ref List<List<CiDyNode>> filaments)
        {
            List<List<CiDyNode>> cycles = new List<List<CiDyNode>>();
            Dictionary<CiDyNode, List<CiDyNode>> adj = graph.ToDictionary(x => x, x => new List<CiDyNode>(x.adjacentNodes));
            HashSet<string> cycleEdges = new HashSet<string>();
            // Lowest-leftmost first: by x, then by z
            List<CiDyNode> heap = graph.OrderBy(x => x.position.x).ThenBy(x => x.position.z).ToList();
            while (heap.Count > 0)
            {
                CiDyNode v0 = heap[0];
                if (adj[v0].Count == 0)
                {
                    RemoveNode(v0, adj, heap);
                }
                else if (adj[v0].Count == 1)
                {
                    ExtractFilament(v0, adj[v0][0], adj, heap, cycleEdges, filaments);
                }
                else
                {
                    ExtractPrimitive(v0, adj, heap, cycleEdges, cycles, filaments);
                }
            }
            return cycles;
        }

        private static void ExtractPrimitive(CiDyNode v0, Dictionary<CiDyNode, List<CiDyNode>> adj, List<CiDyNode> heap,
        HashSet<string> cycleEdges, List<List<CiDyNode>> cycles, List<List<CiDyNode>> filaments)
        {
            HashSet<CiDyNode> visited = new HashSet<CiDyNode>();
            List<CiDyNode> sequence = new List<CiDyNode>();
            sequence.Add(v0);
            CiDyNode v1 = GetMostTurn(null, v0, adj, false);
            CiDyNode vPrev = v0;
            CiDyNode vCurr = v1;
            while (vCurr != null && vCurr != v0 && !visited.Contains(vCurr))
            {
                sequence.Add(vCurr);
                visited.Add(vCurr);
                CiDyNode vNext = GetMostTurn(vPrev, vCurr, adj, true);
                vPrev = vCurr;
                vCurr = vNext;
            }
            if (vCurr == null)
            {
                // The walk ran into a dead end: peel the filament there
                ExtractFilament(vPrev, adj[vPrev][0], adj, heap, cycleEdges, filaments);
            }
            else if (vCurr == v0)
            {
                // A minimal cycle. Its edges are marked, its first edge is taken out, and any end
                // left hanging is peeled.
                cycles.Add(sequence);
                for (int i = 0; i < sequence.Count; i++)
                {
                    cycleEdges.Add(new CiDyEdge(sequence[i], sequence[(i + 1) % sequence.Count]).name);
                }
                RemoveEdge(v0, v1, adj);
                if (adj[v0].Count == 1)
                {
                    ExtractFilament(v0, adj[v0][0], adj, heap, cycleEdges, filaments);
                }
                if (adj[v1].Count == 1)
                {
                    ExtractFilament(v1, adj[v1][0], adj, heap, cycleEdges, filaments);
                }
            }
            else
            {
                // The walk came back to a node other than v0: v0 starts a filament that leads to a cycle
                while (adj[v0].Count == 2)
                {
                    CiDyNode nxt = adj[v0][0] != v1 ? adj[v0][0] : adj[v0][1];
                    v1 = v0;
                    v0 = nxt;
                }
                ExtractFilament(v0, v1, adj, heap, cycleEdges, filaments);
            }
        }

        // Peels the path that starts with the edge v0 v1, as far as its edges are all cycle edges or
        // all not. A path of cycle edges is only removed; any other is reported as a filament.
        private static void ExtractFilament(CiDyNode v0, CiDyNode v1, Dictionary<CiDyNode, List<CiDyNode>> adj, List<CiDyNode> heap,
        HashSet<string> cycleEdges, List<List<CiDyNode>> filaments)
        {
            bool isCycleEdge = cycleEdges.Contains(new CiDyEdge(v0, v1).name);
            List<CiDyNode> filament = new List<CiDyNode>();
            if (adj[v0].Count >= 3)
            {
                filament.Add(v0);
                RemoveEdge(v0, v1, adj);
                v0 = v1;
            }
            while (adj[v0].Count == 1)
            {
                v1 = adj[v0][0];
                // A filament ends where it meets what is left of a cycle, and the reverse
                if (cycleEdges.Contains(new CiDyEdge(v0, v1).name) != isCycleEdge)
                {
                    break;
                }
                filament.Add(v0);
                RemoveEdge(v0, v1, adj);
                RemoveNode(v0, adj, heap);
                v0 = v1;
            }
            filament.Add(v0);
            if (adj[v0].Count == 0)
            {
                RemoveNode(v0, adj, heap);
            }
            if (!isCycleEdge)
            {
                filaments.Add(filament);
            }
        }

        // Of the neighbours of vCurr other than vPrev, the one with the sharpest turn to the left
        // (counterClockWise) or to the right. With no vPrev the walk comes in heading down z.
        private static CiDyNode GetMostTurn(CiDyNode vPrev, CiDyNode vCurr, Dictionary<CiDyNode, List<CiDyNode>> adj, bool counterClockWise)
        {
            Vector3 dCurr = vPrev != null ? vCurr.position - vPrev.position : new Vector3(0f, 0f, -1f);
            CiDyNode best = null;
            double bestTurn = 0;
            for (int i = 0; i < adj[vCurr].Count; i++)
            {
                CiDyNode vAdj = adj[vCurr][i];
                if (vAdj == vPrev)
                {
                    continue;
                }
                Vector3 dAdj = vAdj.position - vCurr.position;
                // The signed turn from dCurr to dAdj, positive to the left
                double turn = System.Math.Atan2(dCurr.x * dAdj.z - dCurr.z * dAdj.x, dCurr.x * dAdj.x + dCurr.z * dAdj.z);
                if (best == null || (counterClockWise ? turn > bestTurn : turn < bestTurn))
                {
                    best = vAdj;
                    bestTurn = turn;
                }
            }
            return best;
        }

        private static void RemoveEdge(CiDyNode a, CiDyNode b, Dictionary<CiDyNode, List<CiDyNode>> adj)
        {
            adj[a].Remove(b);
            adj[b].Remove(a);
        }

        private static void RemoveNode(CiDyNode v, Dictionary<CiDyNode, List<CiDyNode>> adj, List<CiDyNode> heap)
        {
            foreach (CiDyNode other in adj[v].ToList())
            {
                RemoveEdge(v, other, adj);
            }
            heap.Remove(v);
        }
    }
