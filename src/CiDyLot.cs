using UnityEngine;
using System.Collections.Generic;


    ///<summary>
    ///One lot of a cell: its outline in world space, and whether it has no building
    ///</summary>
    public class CiDyLot
    {
        public List<Vector3> lotPrint = new List<Vector3>(0);
        public bool empty = true;
    }
