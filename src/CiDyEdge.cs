using UnityEngine;
using System;


    ///<summary>
    ///A connection between two nodes of the graph.
    ///Its name is the same from either end, so roads named after it are found from both nodes.
    ///</summary>
    [Serializable]
    public class CiDyEdge
    {
        public string name;
        public CiDyNode v1;
        public CiDyNode v2;

        public CiDyEdge(CiDyNode a, CiDyNode b)
        {
            v1 = a;
            v2 = b;
            // The names are put in ordinal order so both directions give the same name
            if (string.CompareOrdinal(a.name, b.name) <= 0)
            {
                name = a.name + b.name;
            }
            else
            {
                name = b.name + a.name;
            }
        }

        // Links the two nodes both ways
        public void ConnectNodes()
        {
            v1.AddNode(v2);
            v2.AddNode(v1);
        }

        // Unlinks the two nodes
        public void SeperateEdge()
        {
            v1.RemoveNode(v2);
            v2.RemoveNode(v1);
        }
    }
