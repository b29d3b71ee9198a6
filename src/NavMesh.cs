/*
 * Loads a grid-based navigation graph from XML, indexes every walkable cell on two planes to the
 * Node that owns it, and answers the player's path queries against it. Nodes are sets of integer
 * cells: unary links join nodes into one walkable area, and binary links, added after loading,
 * connect nodes through bridge or portal GameObjects. Each frame, Update finds the player's node
 * and uses an iterative-deepening search over binary links to pick the next link object toward
 * TargetToTrack. When tracing is on, it also runs an in-node A* from the player's cell to that
 * object. ParseXML must run before linking, searching or editing, since it creates the node table,
 * the cell index and the edit buffers the other methods read.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Xml;

/// <summary>
/// Start registers the instance as GameFlow.NavMesh and parents it under the permanent manager
/// folder, so one instance serves every level; loading is driven by GameFlow.OnLoadLevel.
/// </summary>
public class NavMesh : MonoBehaviour
{
    /// <summary>
    /// One navigation region: a sparse set of cells keyed by x, then y, each with a non-zero access
    /// byte, plus its links. A cell whose byte is 0 or that is absent is not walkable, since
    /// GetPoint returns 0 for both.
    /// </summary>
    [Serializable]
    public class Node
    {
        /// <summary>
        /// Plane index, 0 or 1. ParseXML and FindNodeFromPosition use it to index two-entry arrays,
        /// and the gizmos place it at z = plane * 20.
        /// </summary>
        public int plane = 0;
        /// <summary>
        /// Holds the accessValue of the last Point child that carried one, because
        /// ExtractNodeFromXML overwrites it point by point; ParseXML lists the node's cells as nav
        /// points only when it equals 2.
        /// </summary>
        public int accessValue;
        public Dictionary<int, Dictionary<int, byte>> accessiblePoint;
        /// <summary>
        /// Cells marked by manX/manY attributes in the XML. Only the presence of those attributes
        /// matters, and GetNewLines writes these cells as six-field rows.
        /// </summary>
        public Dictionary<int, List<int>> manualyAddedPoint;
        /// <summary>
        /// Keys into the shared node table for nodes that form one walkable area with this one.
        /// Searches follow them transitively, with a visited list so that cycles end.
        /// </summary>
        public List<int> unaryLinkIds = new List<int>();
        /// <summary>
        /// binaryLinkIds and binaryLinkGO are parallel: entry i of each describes the same
        /// neighbour. The link builders add a list holding one GameObject together with each new
        /// id, so binaryLinkGO[i][0] exists for every i.
        /// </summary>
        public List<int> binaryLinkIds = new List<int>();
        public List<List<GameObject>> binaryLinkGO = new List<List<GameObject>>();
        public int nodeKey;
        
        /// <summary>
        /// OnDrawGizmos compares these two points on linked nodes to choose which ends the unary
        /// link lines join.
        /// </summary>
        public Vector2 FirstAddedPoint = Vector2.zero;
        public Vector2 LastAddedPoint;
        /// <summary>
        /// Running sum of added cell coordinates; GetCenterPoint divides it by numberOfPoint, the
        /// count of distinct cells.
        /// </summary>
        private Vector2 centerPoint = Vector2.zero;
        private int numberOfPoint = 0;
        
        public Node()
        {
            accessiblePoint = new Dictionary<int, Dictionary<int, byte>>();
            manualyAddedPoint = new Dictionary<int, List<int>>();
        }

        public Vector2 GetCenterPoint(){
            Vector2 center = centerPoint;
            center.x = center.x / numberOfPoint; 
            center.y = center.y / numberOfPoint;
            return center;
        }
        
        static Dictionary<string,int> hn,hp,hq;
        
        /// <summary>
        /// Builds a Node from a Node element and returns null for any other element name. The plane
        /// and key attributes set plane and nodeKey, and other attributes are ignored. Binary links
        /// are not read here; the bridge and portal linkers create them at runtime.
        /// </summary>
        public static NavMesh.Node ExtractNodeFromXML(System.Xml.XmlNode xmlNode)
        {
            if (xmlNode.Name == "Node")
            {
                NavMesh.Node n = new NavMesh.Node();

                foreach (System.Xml.XmlAttribute attr in xmlNode.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "plane":
                            n.plane = StringConversion.FromString<int>(attr.Value);
                            break;
                        case "key":
                            n.nodeKey = StringConversion.FromString<int>(attr.Value);
                            break;   
                    }
                }
                foreach (System.Xml.XmlNode c in xmlNode.ChildNodes)
                {
                    if (c.Name == "Point")
                    {
                        // Int32.MinValue marks a coordinate as absent, and an accessValue of 0
                        // marks the point as not walkable.
                        int x = Int32.MinValue; int y = Int32.MinValue; byte accessValue = 0;
                        int manX = Int32.MinValue; int manY = Int32.MinValue;
                        foreach (System.Xml.XmlAttribute attrP in c.Attributes)
                        {
                            switch (attrP.Name)
                            {
                                case "x":
                                    x = StringConversion.FromString<int>(attrP.Value);
                                    break;
                                case "y":
                                    y = StringConversion.FromString<int>(attrP.Value);
                                    break;
                                case "accessValue":
                                    // The cast to byte keeps only the low eight bits, so a value
                                    // of 258 is stored as 2.
                                    accessValue = (byte)StringConversion.FromString<int>(attrP.Value);
                                    n.accessValue = accessValue;
                                    break;
                                case "manX":
                                    manX = StringConversion.FromString<int>(attrP.Value);
                                    break;
                                case "manY":
                                    manY = StringConversion.FromString<int>(attrP.Value);
                                    break;   
                            }
                        }

                        // A Point is kept only when it has both coordinates and a non-zero access
                        // value. For example, x=4 and y=7 with no accessValue drops the point
                        // entirely, even when manX and manY are present.
                        if (accessValue != 0 && x > int.MinValue && y > int.MinValue)
                        {
                            n.AddPoint(x, y, accessValue);

                            // The manX and manY values are not stored; having both of them just
                            // makes the cell count as manually added.
                            if (manX > int.MinValue && manY > int.MinValue)
                            {
                                if (!n.manualyAddedPoint.ContainsKey(x))
                                    n.manualyAddedPoint.Add(x, new List<int>());
                                n.manualyAddedPoint[x].Add(y);
                            }
                        }
                    }
                    // Each nodeKey attribute on a UnaryLink child adds one key. The key is not
                    // checked against the node table here, so later lookups into _nodeList need it
                    // to exist there.
                    if(c.Name == "UnaryLink")
                    {
                        foreach (System.Xml.XmlAttribute attrP in c.Attributes)
                        {
                            switch (attrP.Name)
                            {
                                case "nodeKey":
                                    n.unaryLinkIds.Add(StringConversion.FromString<int>(attrP.Value));
                                    break; 
                            }
                        }
                    }
                }
                return n;
            }
            return null;
        }
        /// <summary>
        /// Stores the highest access value seen for a cell: AddPoint(3,4,1) followed by
        /// AddPoint(3,4,2) leaves 2, and numberOfPoint grows only on the first call.
        /// FirstAddedPoint is set once, while it is still zero, and LastAddedPoint is set on every
        /// call.
        /// </summary>
        public void AddPoint(int x, int y, byte accessValue)
        {
            if (!accessiblePoint.ContainsKey(x))
                accessiblePoint.Add(x, new Dictionary<int, byte>());

            if (accessiblePoint[x].ContainsKey(y)){
                if (accessValue > accessiblePoint[x][y])
                    accessiblePoint[x][y] = accessValue;
            }
            else{
                accessiblePoint[x].Add(y, accessValue);
                numberOfPoint++;
            }
            this.centerPoint.x += x;
            this.centerPoint.y += y;

            if(FirstAddedPoint == Vector2.zero)
                FirstAddedPoint = new Vector2(x, y);
            LastAddedPoint = new Vector2(x, y);
        }
        /// <summary>
        /// Does nothing when the cell is absent. Otherwise it lowers the count, subtracts the
        /// coordinates from the sums and drops any manual mark; the inner dictionary for x is left
        /// in place even when it becomes empty.
        /// </summary>
        public void RemovePoint(int x, int y)
        {
            if(accessiblePoint.ContainsKey(x) && accessiblePoint[x].ContainsKey(y))
            {
                accessiblePoint[x].Remove(y);
                numberOfPoint--;
                this.centerPoint.x -= x;
                this.centerPoint.y -= y;

                if(manualyAddedPoint.ContainsKey(x))
                    manualyAddedPoint[x].Remove(y);
            }
        }

        /// <summary>
        /// Returns 0 for cells this node does not own, so every caller treats 0 as blocked.
        /// </summary>
        public byte GetPoint(int x, int y)
        {
            byte value = 0;
            if (accessiblePoint.ContainsKey(x) && accessiblePoint[x].ContainsKey(y))
                value = accessiblePoint[x][y];
            return value;
        }


        /// <summary>
        /// Lists every node reached by a binary link, either from this node or from any node joined
        /// to it through unary links. Each is paired with that link's GameObject nearest the
        /// player.
        /// </summary>
        public List<KeyValuePair<Node, GameObject>> GetNeightboursNode(Dictionary<int, Node> nodeList)
        {
            return GetNeightboursNode(nodeList, new List<Node>());
        }
        /// <summary>
        /// visitedNode is shared across the recursion, so each unary-connected node contributes its
        /// binary links once and unary cycles terminate. A neighbour reached from two different
        /// nodes appears twice in the result.
        /// </summary>
        private List<KeyValuePair<Node,GameObject>> GetNeightboursNode(Dictionary<int, Node> nodeList, List<Node> visitedNode)
        {
            List<KeyValuePair<Node, GameObject>> lst = new List<KeyValuePair<Node, GameObject>>();

            if (!visitedNode.Contains(this))
            {
                visitedNode.Add(this);
                for (int i = 0; i < binaryLinkIds.Count; i++)
                {
                    // Picks, among the GameObjects of link i, the one closest to the player in 3D;
                    // with a single object the inner loop does not run. This reads
                    // GameFlow.Player, so it must be set.
                    GameObject bridgeCrossed = binaryLinkGO[i][0];
                    for (int j = 1; j < binaryLinkGO[i].Count; j++)
                    {
                        if (Vector3.Distance(GameFlow.Player.transform.position, bridgeCrossed.transform.position) > Vector3.Distance(GameFlow.Player.transform.position, binaryLinkGO[i][j].transform.position))
                            bridgeCrossed = binaryLinkGO[i][j];
                    }
                    lst.Add(new KeyValuePair<Node, GameObject>(nodeList[binaryLinkIds[i]], bridgeCrossed));
                }
                foreach (int i in unaryLinkIds)
                {
                    // Unary neighbours are expanded with the same visited list, and their binary
                    // neighbours are merged into this result.
                    lst.AddRange(nodeList[i].GetNeightboursNode(nodeList, visitedNode));
                }
            }
            return lst;
        }
        
        /// <summary>
        /// Returns this node plus every node reachable from it through unary links, each exactly
        /// once; the A* generates moves into all of them.
        /// </summary>
        public List<Node> GetUnaryNeightboursNode()
        {
            return GetUnaryNeightboursNode(new List<Node>());
        }
        /// <summary>
        /// The visited list doubles as the result. The recursive call's return value is not needed,
        /// because every call appends to the same list.
        /// </summary>
        private List<Node> GetUnaryNeightboursNode(List<Node> visitedNode)
        {
            if (!visitedNode.Contains(this))
            {
                visitedNode.Add(this);
                foreach (int i in unaryLinkIds)
                {
                    NavMesh._nodeList[i].GetUnaryNeightboursNode(visitedNode); ;
                }
            }
            return visitedNode;
        }
    }
    /// <summary>
    /// OnLoadLevel always sets Compass; ForceLoadLevel picks a type from the file name through
    /// navigationTypeToSignature.
    /// </summary>
    public enum NavMeshType
    {
        Compass,
        Ground,
        Flying,
        Undersea,
        Geometric
    }

    public NavMeshType CurrentNavMeshType;

    /// <summary>
    /// Name of the XML root element whose Node children ParseXML reads.
    /// </summary>
    public const string NAVMESH = "NavMesh";
    /// <summary>
    /// Prefix of the asset bundle name; OnLoadLevel appends the level name to it before requesting
    /// the bundle.
    /// </summary>
    public const string NAVMESH_PREFIX = "NavMesh_";
    public string LevelName;
    /// <summary>
    /// Static, so Node.GetUnaryNeightboursNode can resolve keys without a NavMesh reference. Every
    /// instance shares this one table, and each ParseXML replaces it.
    /// </summary>
    private static Dictionary<int, Node> _nodeList;
    /// <summary>
    /// Two-entry array indexed by plane, then x, then y, giving the Node that owns each cell.
    /// ParseXML builds it and FindNodeFromPosition reads it.
    /// </summary>
    private Dictionary<int, Dictionary<int,Node>>[] _worldRepresentation;
    /// <summary>
    /// Sorted labels for the cells of nodes whose accessValue is 2.
    /// </summary>
    private List<string> _navPoints;
    /// <summary>
    /// Set by ParseXML so that Update links bridges and portals once, after the loading screen is
    /// gone.
    /// </summary>
    private bool _needToGenerateBridgeLinks;
    /// <summary>
    /// Node under the player, refreshed on every Update; null when the player stands on no indexed
    /// cell.
    /// </summary>
    private Node _playerNode;

    public List<string> NavPoints
    {
        get { return _navPoints; }
    }

    /// <summary>
    /// A search state for the in-node A*. It holds the candidate player cell, the target cell, the
    /// steps taken, the parent state used to rebuild the path, and the Node whose cells the state
    /// stands on.
    /// </summary>
    [Serializable]
    private class AStarState
    {
        /// <summary>
        /// Shared by all states and only ever increased, by 0.005 for each state created. Adding it
        /// to the distance gives a later state a slightly larger open-list key than an earlier
        /// state at the same distance, which keeps keys apart in the SortedList.
        /// </summary>
        static float heuristicIncrement = 0;

        /// <summary>
        /// Manhattan distance from the state's cell to the target; for example, (2,5) to (6,3)
        /// gives 4 + 2 = 6.
        /// </summary>
        public float GetHeuristic()
        {
            return Math.Abs(monkeyX - targetX) + Math.Abs(monkeyY - targetY);
        }
        
        public float CurrentPathDone
        {
            get { return currentPathDone; }
        }
        
        
        int monkeyX, monkeyY;
        int targetX, targetY;
        /// <summary>
        /// Open-list key: the Manhattan distance plus the increment at creation time. It does not
        /// include the steps already taken, so the open list is ordered by distance to the target
        /// alone.
        /// </summary>
        float heuristique;
        float currentPathDone;
        AStarState parent;
        Node currentNode;

        public AStarState(int monkeyX, int monkeyY, int targetX, int targetY, float pathDone, AStarState parent, Node currentNode)
        {
            this.monkeyX = monkeyX;
            this.monkeyY = monkeyY;
            this.targetX = targetX;
            this.targetY = targetY;
            heuristicIncrement += 0.005f;
            heuristique = GetHeuristic() + heuristicIncrement;
            currentPathDone = pathDone;
            this.parent = parent;
            this.currentNode = currentNode;

        }

        /// <summary>
        /// True when the state's cell equals the target cell; only cells are compared, not nodes.
        /// </summary>
        public bool isSuccessState()
        {
            return (this.monkeyX == this.targetX && this.monkeyY == this.targetY);
        }

        public Vector2 GetMonkeyPosition()
        {
            return new Vector2(this.monkeyX, this.monkeyY);
        }

        public AStarState Parent
        {
            get { return parent; }
        }

       /// <summary>
       /// Generates moves from this cell into the current node and into every node unary-linked to
       /// it, tagging each successor with the node that owns its new cell. Repeats of the same cell
       /// are merged by FillOpenList, which keys states by position.
       /// </summary>
       public List<AStarState> getNeightboors()
        {
            List<AStarState> output = new List<AStarState>();
            foreach (Node n in currentNode.GetUnaryNeightboursNode())
            {
                 GetPositionNeightboors(currentNode, n, ref output);
                
            }
            GetPositionNeightboors(currentNode, currentNode, ref output);
            return output;
        }

        /// <summary>
        /// Tries the four axis-aligned steps, each costing 1; a step needs a non-zero access value
        /// in possibleNextNode. Moving up (y+1) also needs the current cell's value in currentNode
        /// to be at least the destination's value: stepping from 3 to 2 is allowed, from 1 to 2 is
        /// not.
        /// </summary>
        void GetPositionNeightboors(Node currentNode, Node possibleNextNode, ref List<AStarState> output)
        {
            if (possibleNextNode.GetPoint(monkeyX + 1, monkeyY) != 0)
                output.Add(new AStarState(monkeyX + 1, monkeyY, targetX, targetY, currentPathDone + 1, this,  possibleNextNode));
            if (possibleNextNode.GetPoint(monkeyX - 1, monkeyY) != 0)
                output.Add(new AStarState(monkeyX - 1, monkeyY, targetX, targetY, currentPathDone + 1, this,  possibleNextNode));
            if (possibleNextNode.GetPoint(monkeyX, monkeyY + 1) != 0 && currentNode.GetPoint(monkeyX, monkeyY) >= possibleNextNode.GetPoint(monkeyX, monkeyY + 1))
                output.Add(new AStarState(monkeyX, monkeyY + 1, targetX, targetY, currentPathDone + 1, this, possibleNextNode));
            if (possibleNextNode.GetPoint(monkeyX, monkeyY - 1) != 0)
                output.Add(new AStarState(monkeyX, monkeyY - 1, targetX, targetY, currentPathDone + 1, this,  possibleNextNode));
        }

        public bool IsSame(AStarState aState)
        {
            return (monkeyY == aState.monkeyY && monkeyX == aState.monkeyX);
        }

        /// <summary>
        /// Compares total estimated cost, distance plus steps taken, without the increment. It
        /// returns this on a tie, so in FillOpenList a new state replaces an old one when its cost
        /// is lower or equal.
        /// </summary>
        public AStarState TakeBetter(AStarState aState)
        {
            return ((GetHeuristic() + CurrentPathDone) > (aState.GetHeuristic() + aState.CurrentPathDone))  ? aState : this ;
        }

        public float Heuristique
        {
            get { return heuristique; }
        }

        /// <summary>
        /// Cell position, used as the key in positionList and closedList.
        /// </summary>
        public Vector2 Signature
        {
            get { return GetMonkeyPosition(); }
        }
    }
    
    /// <summary>
    /// Declaration order matters because NewCompassActive compares modes with &gt;=.
    /// </summary>
    public enum CompassMode
    {
        old,
        phase1,
        phase2,
        EnumLenght
    }
    
    private CompassMode _currentCompassMode = CompassMode.phase1;
    /// <summary>
    /// Setting phase2 turns TraceOverallPath on; setting any other mode leaves TraceOverallPath as
    /// it was.
    /// </summary>
    public CompassMode CurrentCompassMode
    {
        get
        {
            return _currentCompassMode;
        }

        set
        {
            _currentCompassMode = value;

            if( _currentCompassMode == CompassMode.phase2)
            {
                TraceOverallPath = true;
            }
        }
    }

    /// <summary>
    /// True for phase1 and for every value declared after it; OnLoadLevel loads nothing while it is
    /// false.
    /// </summary>
    public bool NewCompassActive { get { return CurrentCompassMode >= CompassMode.phase1; } }
    
    /// <summary>
    /// OnDestroy removes a handler built from the same method and target, which delegate equality
    /// treats as the same handler, so the subscription is undone.
    /// </summary>
    public void Start()
    {
        transform.parent = RoomManager.GetPermanentManagerFolder().transform;

        GameFlow.OnLoadLevel += new GameFlow.OnLoadLevelHandler(OnLoadLevel);
        GameFlow.NavMesh = this;
    }

    public void OnDestroy()
    {
        GameFlow.OnLoadLevel -= new GameFlow.OnLoadLevelHandler(OnLoadLevel);
    }

    /// <summary>
    /// True only after a parse has produced at least one node.
    /// </summary>
    public bool IsLoaded()
    {
        return (_nodeList != null && _nodeList.Count > 0);
    }

    /// <summary>
    /// Returns the shared node table itself, keyed by nodeKey, not the string labels exposed by
    /// NavPoints.
    /// </summary>
    public Dictionary<int,Node> GetNavPoints()
    {
        return _nodeList;
    }


    /// <summary>
    /// Runs in a fixed order each frame: deferred linking, locating the player's node, path
    /// tracing, then focus and target bookkeeping. The player's node must be found before the
    /// searches, because they all start from it.
    /// </summary>
    public void Update()
    {
        // Linking waits for the loading screen to end because it reads bridges, detectors and
        // portals from the scene. The flag is cleared first, so linking runs once per parse.
        if (_needToGenerateBridgeLinks && !GameFlow.IsLoadingScreenEnable())
        {
            _needToGenerateBridgeLinks = false;
            CreateLinkForBridge();
            CreateLinkForTeleportingPortals();
        }

        if (GameFlow.Player != null)
        {
            _playerNode = FindNodeFromObject(GameFlow.Player);
        }

        if (TraceOverallPath && TargetToTrack != null && _playerNode != null)
        {
            // The result is the link object to cross next, or the target itself when it shares the
            // player's area; null means no route was found within the search's depth limits.
            GameObject goInNodeTarget = PathToTarget(TargetToTrack);

            // Positions are truncated toward zero into integer cells: x = 4.9 gives cell 4, and x
            // = -0.5 gives cell 0.
            int playerPosX = (int)GameFlow.Player.transform.position.x;
            int playerPosY = (int)GameFlow.Player.transform.position.y;

            if(goInNodeTarget == null)
            {
                CanTraceOverallPath = false;
                PathInCurrentNode.Clear();
            }
            else 
            if(_inNodeTarget != goInNodeTarget || _playerLastPositionX != playerPosX || _playerLastPositionY != playerPosY)
            {
                CanTraceOverallPath = true;
                PathInCurrentNode.Clear();
                AStartInNodePathToTarget(PathInCurrentNode, goInNodeTarget);
            }

            _inNodeTarget = goInNodeTarget;
            _playerLastPositionX = playerPosX; 
            _playerLastPositionY = playerPosY;
            }
        else
        {
            // Resetting the last cell to Int32.MinValue forces a fresh A* the next time tracing
            // becomes possible.
            CanTraceOverallPath = false;
            PathInCurrentNode.Clear();
            _inNodeTarget = null;
            _playerLastPositionX = Int32.MinValue;
            _playerLastPositionY = Int32.MinValue; 
        }


        if (!string.IsNullOrEmpty(ObjectToFind) && GameObject.Find(ObjectToFind) != null)
        {
            _nodeOnFocus = FindNodeFromObjectName(ObjectToFind);
            // SameNode reports whether the named object lies in the player's node or in a node
            // unary-linked to it.
            SameNode = PlayerSameNodeAsTarget(GameObject.Find(ObjectToFind));
        }
        if (TrackMonkey)
        {
            _nodeOnFocus = FindNodeFromObject(GameFlow.Player);
        }
        else
        {
            _nodeOnFocus = null;
        }
        // NextTarget holds the position of the next link object or of the target, or Vector3.zero
        // when no route is found. It keeps its last value while the target or the player's node is
        // missing.
        if (TargetToTrack != null && _playerNode != null)
        {
            GameObject targetInNode = PathToTarget(TargetToTrack);

            if (targetInNode == null)
            {
                NextTarget = Vector3.zero;
            }
            else
            {
                NextTarget = targetInNode.transform.position;
            }
        }
    }

    /// <summary>
    /// Fills pathInCurrentNode with cells from the target back to the player's cell, so the first
    /// entry is the target and the last is the start. It is left empty when the open list runs out
    /// without reaching the target. Both endpoints are truncated to integer cells, and the start
    /// state belongs to _playerNode.
    /// </summary>
    void AStartInNodePathToTarget(List<Vector2> pathInCurrentNode, GameObject inNodeTarget)
    {
        int targetX = (int)inNodeTarget.transform.position.x;
        int targetY = (int)inNodeTarget.transform.position.y;






        //A Start du pauvre
        AStarState startingState = new AStarState((int)GameFlow.Player.transform.position.x, (int)GameFlow.Player.transform.position.y, targetX, targetY, 0, null, _playerNode);

        // The three collections are fields reused across runs, so they must be cleared before each
        // search.
        openList.Clear();
        closedList.Clear();
        positionList.Clear();

        openList.Add(startingState.Heuristique, startingState);
        positionList.Add(startingState.Signature, startingState);

        bool pathFound = false;
        do
        {
            //Si je ne peux pas bouger
            if (openList.Count == 0)
            {
                pathInCurrentNode.Clear();
                pathFound = true;
            }
            else
            {
                // Takes the state with the smallest key, meaning the one nearest the target by
                // Manhattan distance, and moves it to the closed list.
                AStarState nextState = IsolateNextState();
                if (nextState.isSuccessState())
                {
                    pathInCurrentNode.Add(nextState.GetMonkeyPosition());
                    // Parent links end at the start state, whose parent is null.
                    while (nextState.Parent != null)
                    {
                        nextState = nextState.Parent;
                        pathInCurrentNode.Add(nextState.GetMonkeyPosition());
                    }
                    pathFound = true;
                }
                else
                {
                    FillOpenList(nextState.getNeightboors());
                }
            }
        } while (!pathFound);
    }

    /// <summary>
    /// Open states keyed by Heuristique. Two states with identical keys cannot both be stored, so
    /// on a clash the add paths keep the one with the smaller distance.
    /// </summary>
    SortedList<float, AStarState> openList = new SortedList<float, AStarState>();
    /// <summary>
    /// Open states by cell, used to find an existing open state for the same cell.
    /// </summary>
    Dictionary<Vector2, AStarState> positionList = new Dictionary<Vector2, AStarState>();
    /// <summary>
    /// Expanded states by cell; a cheaper path to a closed cell moves that cell back to the open
    /// side.
    /// </summary>
    Dictionary<Vector2, AStarState> closedList = new Dictionary<Vector2, AStarState>();

    /// <summary>
    /// Merges successor states into the search by cell. An open cell is replaced when the new cost
    /// is lower or equal, a closed cell is reopened on the same test, and an unseen cell is added.
    /// The cost used here is distance plus steps, while openList orders states by Heuristique.
    /// </summary>
    private void FillOpenList(List<AStarState> neightboors)
    {
        foreach (AStarState aState in neightboors)
        {
            if (positionList.ContainsKey(aState.Signature))
            {

                AStarState alreadyComputeState = positionList[aState.Signature];
                
                if (aState.TakeBetter(alreadyComputeState) == aState)
                {
                    positionList[aState.Signature] = aState;
                    // Both keys are removed so the replaced state no longer appears in the open
                    // list.
                    openList.Remove(aState.Heuristique);
                    openList.Remove(alreadyComputeState.Heuristique);
                    
                    openList.Add(aState.Heuristique, aState);
                }
            }
            else
                if (closedList.ContainsKey(aState.Signature))
                {
                    AStarState cacheState = closedList[aState.Signature];

                    if(aState.TakeBetter(cacheState) == aState)
                    {
                        closedList.Remove(cacheState.Signature);
                        positionList.Add(aState.Signature, aState);

                        if(openList.ContainsKey(aState.Heuristique))
                        {
                            if (aState.GetHeuristic() < openList[aState.Heuristique].GetHeuristic())
                            {
                                openList[aState.Heuristique] = aState;
                            }
                        }
                        else
                        {
                            openList.Add(aState.Heuristique, aState);
                        }
                    }
                }
                else
                {
                    positionList.Add(aState.Signature, aState);
                    if (openList.ContainsKey(aState.Heuristique))
                    {
                        if (aState.GetHeuristic() < openList[aState.Heuristique].GetHeuristic())
                        {
                            openList[aState.Heuristique] = aState;
                        }
                    }
                    else
                    {
                        openList.Add(aState.Heuristique, aState);
                    }
                }

        }
    }

    private AStarState IsolateNextState()
    {
        // SortedList keeps keys in ascending order, so Keys[0] is the smallest; the caller has
        // already checked that the list is not empty.
        AStarState positionCourante = openList[openList.Keys[0]];
        // Any older closed state for the same cell is removed first, so the following Add does not
        // throw on a duplicate key.
        closedList.Remove(positionCourante.Signature);
        closedList.Add(positionCourante.Signature, positionCourante);
        openList.Remove(positionCourante.Heuristique);
        positionList.Remove(positionCourante.Signature);
        return positionCourante;
    }

    /// <summary>
    /// Iterative deepening: each pass clears the budget table, the depth limit runs 1, 2 and upward
    /// to the node count, and the first pass that reaches the target stops. Returns the link
    /// GameObject for the first hop from currentNode, the target itself when currentNode already
    /// shares its area, or null. currentNode must not be null, which Update ensures by checking
    /// _playerNode.
    /// </summary>
    private GameObject BreadthFirstSearch(GameObject go, NavMesh.Node currentNode)
    {
        int limitLenght = 0;
        GameObject target = null;
        while (target == null && limitLenght < _nodeList.Count)
        {
            limitLenght++;
            _searchBudget.Clear();
            target = RecursiveBreadthFirstSearch(go, currentNode, limitLenght);
        }
        return target;
    }
    /// <summary>
    /// Largest depth budget each Node has already been searched with during the current pass.
    /// </summary>
    private Dictionary<NavMesh.Node, int> _searchBudget = new Dictionary<NavMesh.Node, int>();
    /// <summary>
    /// Tests the target before the depth check, so a pass with limit L still tests nodes L+1 hops
    /// away. With L = 1, the start gets budget 1 and its neighbours 0; their neighbours get -1 and
    /// are tested, then stop. A node already searched in this pass with an equal or larger budget
    /// is skipped, since that search covered everything this one could reach.
    /// </summary>
    private GameObject RecursiveBreadthFirstSearch(GameObject go, NavMesh.Node currentNode, int limitLenght)
    {
        if (SameNodeAsTarget(go, currentNode))
            return go;

        if (limitLenght < 0)
            return null;

        int bestBudget;
        if (_searchBudget.TryGetValue(currentNode, out bestBudget) && bestBudget >= limitLenght)
            return null;
        _searchBudget[currentNode] = limitLenght;

        List<KeyValuePair<NavMesh.Node, GameObject>> newNodeToSearch = currentNode.GetNeightboursNode(_nodeList);
        if (newNodeToSearch.Count == 0)
            return null;
        limitLenght--;
        GameObject resultTarget = null;
        // On success, each level replaces the result with its own link object on the way back up,
        // so the outermost call returns the first hop's object. For example, node A to B by bridge
        // b1, then B to C by portal p2, returns b1.
        for (int i = 0; i < newNodeToSearch.Count && resultTarget == null; i++)
        {
            resultTarget = RecursiveBreadthFirstSearch(go, newNodeToSearch[i].Key, limitLenght);
            if (resultTarget != null)
            {
                resultTarget = newNodeToSearch[i].Value;
                break;
            }
        }
        return resultTarget;
    }

    /// <summary>
    /// Next object to walk toward to reach go from the player's node; BreadthFirstSearch handles
    /// the same-area and no-route cases.
    /// </summary>
    public GameObject PathToTarget(GameObject go)
    {
        return BreadthFirstSearch(go, _playerNode);
    }


    public bool PlayeIsInANode()
    {
        return _playerNode != null;
    }

    /// <summary>
    /// Always the negation of PlayerSameNodeAsTarget for the same state. It gives true when go is
    /// null or either node is missing.
    /// </summary>
    public bool PlayerNotSameNodeAsTarget(GameObject go)
    {
        if (go == null)
        {
            return true;
        }
        NavMesh.Node targetNode = FindNodeFromObject(go);

        bool sameNode = targetNode != null && _playerNode != null && targetNode == _playerNode;

        bool isChild = false;
        if (sameNode == false && targetNode != null && _playerNode != null)
        {
            isChild = IsChildNode(_playerNode, targetNode, new List<NavMesh.Node>());
        }

        return (!sameNode && !isChild);
    }

    public bool PlayerSameNodeAsTarget(GameObject go)
    {
        return SameNodeAsTarget(go, _playerNode);
    }

    /// <summary>
    /// True when go stands on node or on a node reachable from it by unary links; false when go,
    /// the node under go, or node is null.
    /// </summary>
    private bool SameNodeAsTarget(GameObject go, NavMesh.Node node)
    {
        if (go == null)
            return false;

        NavMesh.Node targetNode = FindNodeFromObject(go);

        bool sameNode = targetNode != null && node != null && targetNode == node;

        bool isChild = false;
        if (sameNode == false && targetNode != null && node != null)
        {
            isChild = IsChildNode(node, targetNode, new List<NavMesh.Node>());
        }

        return (sameNode || isChild);
    }

    /// <summary>
    /// Depth-first walk over unary links starting at parent, with visitedNode stopping cycles. Only
    /// direct and transitive unary children count; parent itself is compared by the callers.
    /// </summary>
    private bool IsChildNode(NavMesh.Node parent, NavMesh.Node possibleChild, List<NavMesh.Node> visitedNode)
    {
        if (parent.unaryLinkIds.Count == 0 || visitedNode.Contains(parent))
            return false;

        if (parent.unaryLinkIds.Contains(possibleChild.nodeKey))
            return true;

        visitedNode.Add(parent);
        bool isChildVar = false;

        for (int i = 0; i < parent.unaryLinkIds.Count && !isChildVar; i++)
        {
            isChildVar = IsChildNode(_nodeList[parent.unaryLinkIds[i]], possibleChild, visitedNode);
        }
        return isChildVar;
    }

    private NavMesh.Node FindNodeFromObjectName(string goName)
    {
        return FindNodeFromObject(GameObject.Find(goName));

    }

    public NavMesh.Node FindNodeFromObject(GameObject go)
    {
        if (go == null)
            return null;
        return FindNodeFromPosition(go.transform.position);

    }
    /// <summary>
    /// A z above 10 means plane 1, matching the z = plane * 20 layout, so z = 20 gives plane 1 and
    /// z = 0 gives plane 0. x and y are truncated, and when (int)y has no cell, (int)(y + 0.5) is
    /// tried: y = 3.6 checks 3, then 4. Returns null before any parse or off the grid.
    /// </summary>
    public NavMesh.Node FindNodeFromPosition(Vector3 position)
    {
        int planeId = position.z > 10 ? 1 : 0;
        if (_worldRepresentation != null && _worldRepresentation[planeId].ContainsKey((int)position.x))
        {
            if (_worldRepresentation[planeId][(int)position.x].ContainsKey((int)position.y))
            {
                return _worldRepresentation[planeId][(int)position.x][(int)position.y];
            }
            else if (_worldRepresentation[planeId][(int)position.x].ContainsKey((int)(position.y + 0.5f)))
            {
                return _worldRepresentation[planeId][(int)position.x][(int)(position.y + 0.5f)];
            }
        }
        return null;
    }


    /// <summary>
    /// Inspector switches and outputs that Update and OnDrawGizmos read or write.
    /// </summary>
    public bool ShowNode;
    public bool RegenerateColors;
    public bool TrackMonkey;
    public string ObjectToFind;
    public bool SameNode;
    public Vector3 NextTarget = Vector3.zero;
    public GameObject TargetToTrack;
    /// <summary>
    /// Node keys to draw; null or empty draws every node on ShowPlane.
    /// </summary>
    public int[] NodeToDisplay;
    public NavMesh.Plane ShowPlane;
    /// <summary>
    /// Hand-edited points per plane, kept apart from the nodes. ParseXML creates them, so AddPoint,
    /// RemovePoint and the gizmos need a parse first.
    /// </summary>
    public Dictionary<int, Dictionary<int, byte>>[] NewlyAddedPoints;

    public bool TraceOverallPath;
    public bool CanTraceOverallPath;
    /// <summary>
    /// Cells from the last A* run, target first.
    /// </summary>
    public List<Vector2> PathInCurrentNode = new List<Vector2>();

    /// <summary>
    /// One random color per node, looked up by enumeration index in OnDrawGizmos.
    /// </summary>
    private List<Color> _debugColorList;

    public List<Vector2> Cursors = new List<Vector2>();
    
    private Node _nodeOnFocus;
    
    /// <summary>
    /// File-name substrings that ForceLoadLevel maps to a NavMeshType. Compass has an empty entry,
    /// which ForceLoadLevel skips.
    /// </summary>
    public Dictionary<NavMeshType, string> navigationTypeToSignature = new Dictionary<NavMeshType, String> {
        { NavMeshType.Compass, "" },
        { NavMeshType.Ground, "Ground_" },
        { NavMeshType.Flying, "Flying_" },
        { NavMeshType.Undersea, "UnderseaNav_" },
        { NavMeshType.Geometric, "GeometricNav_" },        
    };
    
    /// <summary>
    /// Makes exactly one color per node, so every enumeration index i in OnDrawGizmos has a color.
    /// </summary>
    private void RegenerateColor()
    {
        _debugColorList.Clear();
        for (int i = 0; i < _nodeList.Count; i++)
        {
            _debugColorList.Add(new Color(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), 1.0f));
        }
    }
    /// <summary>
    /// Draws only when ShowNode is set and a table is loaded. Each filtered node's cells become
    /// unit cubes at y + 1 and z = plane * 20, with spheres on access values above 1. Then come
    /// lines for unary links, the traced path, the hand-edited points and the cursors.
    /// </summary>
    public void OnDrawGizmos()
    {

        if (RegenerateColors)
        {
            RegenerateColors = false;
            RegenerateColor();
        }

        if (ShowNode && _nodeList != null)
        {
            int i = 0;
            foreach (KeyValuePair<int, Node> dkp in _nodeList)
            {
                Node node = dkp.Value;
                bool nodeFiltered = false;
                if (NodeToDisplay == null || NodeToDisplay.Length == 0)
                {
                    nodeFiltered = true;
                }
                else
                {
                    foreach (int nodekey in NodeToDisplay)
                    {
                        if (node.nodeKey == nodekey)
                        {
                            nodeFiltered = true;
                            break;
                        }
                    }
                }
                // The plane filter runs after the key filter, so a listed node on the other plane
                // is hidden.
                if ((int)ShowPlane != node.plane)
                {
                    nodeFiltered = false;
                }
                if (nodeFiltered)
                {
                    // When a focus node exists it is drawn white and every other node red.
                    if (_nodeOnFocus != null)
                    {
                        if (_nodeOnFocus == node)
                        {
                            Gizmos.color = Color.white;
                        }
                        else
                        {
                            Gizmos.color = Color.red;
                        }
                    }
                    else
                    {
                        Gizmos.color = _debugColorList[i];
                    }
                    foreach (KeyValuePair<int, Dictionary<int, byte>> kpx in node.accessiblePoint)
                    {
                        foreach (KeyValuePair<int, byte> kpy in kpx.Value)
                        {
                            Gizmos.DrawWireCube(new Vector3(kpx.Key, kpy.Key + 1, node.plane * 20), Vector3.one);

                            if (kpy.Value > 1)//Value = 0 normal; 2  Dropdown only; 3 Climb Only
                            {
                                Gizmos.DrawWireSphere(new Vector3(kpx.Key, kpy.Key + 1, node.plane * 20), 0.5f);
                            }
                        }
                    }

                    // Draws each unary link between the closest pair of end points, taking
                    // FirstAddedPoint or LastAddedPoint from each node. The last/last pair is used
                    // whenever no other pair is strictly the smallest, ties included. A short
                    // vertical bar marks the destination end.
                    foreach (int u in node.unaryLinkIds)
                    {
                        Node dest = _nodeList[u];
                        float compDistanceBetweenStartingPoints = Vector2.Distance(node.FirstAddedPoint, dest.FirstAddedPoint);
                        float compDistanceBetweenPoints0 = Vector2.Distance(node.FirstAddedPoint, dest.LastAddedPoint);
                        float compDistanceBetweenPoints1 = Vector2.Distance(node.LastAddedPoint, dest.FirstAddedPoint);
                        float compDistanceBetweenFinishPoints = Vector2.Distance(node.LastAddedPoint, dest.LastAddedPoint);

                        Vector2 start;
                        Vector2 end;

                        if (compDistanceBetweenStartingPoints < compDistanceBetweenPoints0 && compDistanceBetweenStartingPoints < compDistanceBetweenPoints1 && compDistanceBetweenStartingPoints < compDistanceBetweenFinishPoints)
                        {
                            start = node.FirstAddedPoint;
                            end = dest.FirstAddedPoint;
                        }
                        else if (compDistanceBetweenPoints0 < compDistanceBetweenPoints1 && compDistanceBetweenPoints0 < compDistanceBetweenFinishPoints && compDistanceBetweenPoints0 < compDistanceBetweenStartingPoints)
                        {
                            start = node.FirstAddedPoint;
                            end = dest.LastAddedPoint;
                        }
                        else if (compDistanceBetweenPoints1 < compDistanceBetweenFinishPoints && compDistanceBetweenPoints1 < compDistanceBetweenStartingPoints && compDistanceBetweenPoints1 < compDistanceBetweenPoints0)
                        {
                            start = node.LastAddedPoint;
                            end = dest.FirstAddedPoint;
                        }
                        else
                        {
                            start = node.LastAddedPoint;
                            end = dest.LastAddedPoint;
                        }
                        Gizmos.DrawLine(new Vector3(start.x, start.y, node.plane*20), new Vector3(end.x, end.y, dest.plane*20));
                        Gizmos.DrawLine(new Vector3(end.x, end.y, dest.plane * 20), new Vector3(end.x, end.y, dest.plane * 20) + Vector3.up);
                        Gizmos.DrawLine(new Vector3(end.x, end.y, dest.plane * 20), new Vector3(end.x, end.y, dest.plane * 20) + Vector3.down);
                    }
                }
                i++;
            }

            // Path cells owned by the player's node or a unary-linked node are drawn white; a cell
            // found in neither is drawn red on the player's plane.
            if (CanTraceOverallPath)
            {
                foreach (Vector2 v in PathInCurrentNode)
                {
                    Gizmos.color = Color.white;
                    int x = (int)v.x;
                    int y = (int)v.y;
                    Node n = null;
                    if (_playerNode.GetPoint(x, y) != 0)
                    {
                        n = _playerNode;
                    }
                    else
                    {
                        foreach (Node neigbor in _playerNode.GetUnaryNeightboursNode())
                        {
                            if (neigbor.GetPoint(x, y) != 0)
                            {
                                n = neigbor;
                                break;
                            }
                        }
                    }
                    if (n != null)
                    {
                        byte accessValue = n.GetPoint(x, y);
                        Gizmos.DrawWireCube(new Vector3(x, y + 1, n.plane * 20), Vector3.one);
                        if (accessValue > 1)//Value = 0 normal; 2  Dropdown only; 3 Climb Only
                        {
                            Gizmos.DrawWireSphere(new Vector3(x, y + 1, n.plane * 20), 0.5f);
                        }
                    }
                    else
                    {
                        Gizmos.color = Color.red;
                        Gizmos.DrawWireCube(new Vector3(x, y + 1, _playerNode.plane * 20), Vector3.one);
                    }
                }
            }

            // Only the plane selected by ShowPlane gets its hand-edited points drawn, in yellow.
            for (int j = 0; j < 2; j++)
            {
                if ((int)ShowPlane == j)
                {
                    Gizmos.color = Color.yellow;
                    foreach (KeyValuePair<int, Dictionary<int, byte>> kpx in NewlyAddedPoints[j])
                    {
                        foreach (KeyValuePair<int, byte> kpy in kpx.Value)
                        {
                            Gizmos.DrawWireCube(new Vector3(kpx.Key, kpy.Key + 1, j * 20), Vector3.one);

                            if (kpy.Value > 1)//Value = 0 normal; 2  Dropdown only; 3 Climb Only
                            {
                                Gizmos.DrawWireSphere(new Vector3(kpx.Key, kpy.Key + 1, j * 20), 0.5f);
                            }
                        }
                    }
                }
            }

            Gizmos.color = Color.white;
            foreach(Vector2 cursor in Cursors)
            {
                Gizmos.DrawWireCube(new Vector3(cursor.x, cursor.y + 1, (int)ShowPlane * 20), Vector3.one);
            }
        }
    }

    /////////////////////////////////////////////////
    /////////////////   LEVEL LOADING   /////////////
    /////////////////////////////////////////////////
    public void OnLoadLevel(string levelname)
    {
        // Runs only in the new compass modes. It clears the player's node and, if the level's
        // prefab library lists a navmesh asset, starts that asset's download with
        // OnXMLBundlesDownloaded as the callback. The old node table stays until the download is
        // parsed.
        if(NewCompassActive)
        {
            CurrentNavMeshType = NavMeshType.Compass;
            
            _playerNode = null;
            
            AssetInfo assetInfo = null;
            if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(NavMesh.NAVMESH_PREFIX + GameFlow.LevelName, out assetInfo))
            {
                LevelName = GameFlow.LevelName;

                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnXMLBundlesDownloaded, null, NavMesh.NAVMESH_PREFIX + GameFlow.LevelName, false);
            }
        }
    }
    /// <summary>
    /// Parses the downloaded text asset; a missing or empty asset leaves the previous node table in
    /// place.
    /// </summary>
    private void OnXMLBundlesDownloaded(string name, object data)
    {
        TextAsset xml = (TextAsset)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
        _debugColorList = new List<Color>();
        if (xml != null && !String.IsNullOrEmpty(xml.text))
        {
            ParseXML(xml.text);
        }
    }
    void ParseXML(string xmlText)
    {
        XmlDocument doc = new XmlDocument();
        // With XmlResolver set to null, loading the document does not fetch external resources.
        doc.XmlResolver = null;

        if (xmlText.Contains("<?xml version"))
        {
            StringReader sr = new StringReader(xmlText);
            sr.Read();
            doc.LoadXml(sr.ReadToEnd());
        }
        else
        {
            doc.LoadXml(xmlText);
        }
        ParseXML(doc);
    }
    
    /// <summary>
    /// Replaces all navigation state, then reads every Node under the NavMesh root. Node planes
    /// must be 0 or 1 because they index two-entry arrays, and node keys must be unique because
    /// Dictionary.Add throws on a repeat. Linking is deferred to Update through
    /// _needToGenerateBridgeLinks.
    /// </summary>
    void ParseXML(System.Xml.XmlDocument doc)
    {
        _playerNode = null;
        _nodeList = new Dictionary<int, Node>();
        _worldRepresentation = new Dictionary<int, Dictionary<int, Node>>[2];
        _navPoints = new List<String>();

        for (int i = 0; i < 2; i++)
        {
            _worldRepresentation[i] = new Dictionary<int, Dictionary<int, Node>>();
        }
        _debugColorList = new List<Color>();
        NewlyAddedPoints = new Dictionary<int, Dictionary<int, byte>>[2];
        for (int i = 0; i < 2; i++)
        {
            NewlyAddedPoints[i] = new Dictionary<int, Dictionary<int, byte>>();
        }

        foreach (System.Xml.XmlNode node in doc.ChildNodes)
        {
            if (node.Name == NAVMESH)
            {
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "Node")
                    {
                        Node n = NavMesh.Node.ExtractNodeFromXML(child);
                        foreach (KeyValuePair<int, Dictionary<int, byte>> p in n.accessiblePoint)
                        {
                            foreach (KeyValuePair<int, byte> pDeep in p.Value)
                            {
                                if (!_worldRepresentation[n.plane].ContainsKey(p.Key))
                                {
                                    _worldRepresentation[n.plane].Add(p.Key, new Dictionary<int, Node>());
                                }
                                // A cell claimed by a second node is logged and keeps the first
                                // node in the index, though the second node still lists the cell
                                // among its own points.
                                if(_worldRepresentation[n.plane][p.Key].ContainsKey(pDeep.Key))
                                {
                                    Debug.LogError("We have a duplicate node on a same position ->" + p.Key + "," + pDeep.Key);
                                }
                                else
                                {
                                _worldRepresentation[n.plane][p.Key].Add(pDeep.Key, n);


                                // Labels take the form plane.x.y, with three-digit fields and an
                                // underscore before negative numbers. Plane 0, x 5, y -12 gives
                                // 0.005._-012, since the format keeps the minus sign.
                                if (n.accessValue == 2)
                                {
                                    string negativeX = string.Empty;
                                    string negativeY = string.Empty;
                                    if (p.Key < 0)
                                        negativeX = "_";
                                    if (pDeep.Key < 0)
                                        negativeY = "_";

                                    _navPoints.Add(n.plane+"."+negativeX+p.Key.ToString("000") + "." + negativeY + pDeep.Key.ToString("000"));
                                }
                                }

                            }
                        }
                        _nodeList.Add(n.nodeKey, n);
                    }
                }
            }
        }

        _navPoints.Sort();

        // Regenerate debug color list.
        RegenerateColor();

        _needToGenerateBridgeLinks = true;
    }


    /// <summary>
    /// Reads bridges and detectors from both plane roots and links each bridge. Bridges under
    /// either plane use the same two detector arrays: plane 0's for the front side and plane 1's
    /// for the back.
    /// </summary>
    void CreateLinkForBridge()
    {

        BridgeInfo[] bridgeNavMesh0 = GameFlow.Plane0.GetComponentsInChildren<BridgeInfo>();
        BridgeDetector[] bridgeDetector0 = GameFlow.Plane0.GetComponentsInChildren<BridgeDetector>();
        BridgeInfo[] bridgeNavMesh1 = GameFlow.Plane1.GetComponentsInChildren<BridgeInfo>();
        BridgeDetector[] bridgeDetector1 = GameFlow.Plane1.GetComponentsInChildren<BridgeDetector>();

        foreach (BridgeInfo bridge in bridgeNavMesh0)
        {
            LinkNodeOnABridge(bridge, bridgeDetector0, bridgeDetector1);
        }
        foreach (BridgeInfo bridge in bridgeNavMesh1)
        {
            LinkNodeOnABridge(bridge, bridgeDetector0, bridgeDetector1);
        }
    }

    void CreateLinkForTeleportingPortals()
    {
        // Only destinations in the current level are linked; nothing happens when the world graph
        // has no nodes for this level.
        List<DestNode> destinationNodes = GameFlow.WorldGraph.GetLevelWorldGraphNodes(GameFlow.InfoLevel.LevelId);
        if (destinationNodes != null)
        {
            foreach (GameObject portalGO in GameFlow.PortalObjects.Values)
            {
                if (portalGO != null)
                {
                    PortalController portal = portalGO.GetComponent<PortalController>();
                    if (portal != null)
                    {
                        // Link each portal with it's level destination
                        LinkNodeOnAPortal(portal, destinationNodes);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matches the portal's numeric object id against DestNode.PortalID among destinations in the
    /// current level. The first match ends the search, even when its spawn object is missing.
    /// </summary>
    void LinkNodeOnAPortal(PortalController portal, List<DestNode> destinationNodes)
    {

        if (portal != null && destinationNodes != null)
        {
            ObjectUniqueId objId = portal.gameObject.GetComponent<ObjectUniqueId>();
            int objIdInt = BundledXML.ParseInt(objId.ObjectId);
            foreach (DestNode dn in destinationNodes)
            {
                if (dn != null && dn.PortalID == objIdInt && dn.ToLevelID == GameFlow.InfoLevel.LevelId)
                {
                    GameObject toSpawnGo = GameFlow.GetSceneObject(dn.ToSpawnID.ToString());
                    if (toSpawnGo != null)
                    {
                        DoLinkNodeOnPortal(portal.gameObject, toSpawnGo.transform.position);
                    }
                    break; // exit loop
                }
            }
        }
    }

    /// <summary>
    /// Finds the node at the portal and at its spawn point, trying the exact y, then y + 1, then y
    /// - 1. It joins the two with a binary link in both directions, whose GameObject on each side
    /// is the portal.
    /// </summary>
    void DoLinkNodeOnPortal(GameObject portalGO, Vector3 toSpawnPos)
    {
        Vector3 portalPos = portalGO.transform.position;
        Node portalNode = FindNodeFromPosition(portalPos);
        Node toSpawnNode = FindNodeFromPosition(toSpawnPos);
        if (portalNode == null)
        {
            portalNode = FindNodeFromPosition(new Vector3(portalPos.x, portalPos.y + 1, portalPos.z));
        }
        if (portalNode == null)
        {
            portalNode = FindNodeFromPosition(new Vector3(portalPos.x, portalPos.y - 1, portalPos.z));
        }

        if (toSpawnNode == null)
        {
            toSpawnNode = FindNodeFromPosition(new Vector3(toSpawnPos.x, toSpawnPos.y + 1, toSpawnPos.z));
        }
        if (toSpawnNode == null)
        {
            toSpawnNode = FindNodeFromPosition(new Vector3(toSpawnPos.x, toSpawnPos.y - 1, toSpawnPos.z));
        }

        if (portalNode != null && toSpawnNode != null && portalNode.nodeKey != toSpawnNode.nodeKey) // if pos offset is < 1.0f then the portal link could have the same node !
        {
            // A repeated pair adds the portal to the existing link's list instead of creating a
            // new entry, which keeps ids and object lists parallel.
            if (portalNode.binaryLinkIds.Contains(toSpawnNode.nodeKey))
            {
                int key0 = portalNode.binaryLinkIds.IndexOf(toSpawnNode.nodeKey);
                int key1 = toSpawnNode.binaryLinkIds.IndexOf(portalNode.nodeKey);
                portalNode.binaryLinkGO[key0].Add(portalGO);
                toSpawnNode.binaryLinkGO[key1].Add(portalGO);
            }
            else
            {
                portalNode.binaryLinkIds.Add(toSpawnNode.nodeKey);
                toSpawnNode.binaryLinkIds.Add(portalNode.nodeKey);
                portalNode.binaryLinkGO.Add(new List<GameObject>());
                toSpawnNode.binaryLinkGO.Add(new List<GameObject>());
                portalNode.binaryLinkGO[portalNode.binaryLinkGO.Count - 1].Add(portalGO);
                toSpawnNode.binaryLinkGO[toSpawnNode.binaryLinkGO.Count - 1].Add(portalGO);
            }
        }
        else
        {
            Debug.LogError("Portal --> " + portalGO.name + " could not be linked by NavMesh " + portalGO.transform.position + " :: Portal node found ?" + (portalNode != null) + " :: To Spawn node found ?" + (toSpawnNode != null));
        }
    }

    /// <summary>
    /// Looks for the front node at z 0 and the back node at z 20, at the bridge's x and y, retrying
    /// at y + 1 and then y - 1; the -= 2 undoes the earlier increment. Each side's link object is
    /// the bridge detector nearest the bridge on that side's plane. A bridge whose two sides are
    /// the same node adds nothing and logs nothing.
    /// </summary>
    private void LinkNodeOnABridge(BridgeInfo bridge, BridgeDetector[] bridgeDetector0, BridgeDetector[] bridgeDetector1)
    {
        NavMesh.Node front = null;
        NavMesh.Node back = null;

        Vector3 posFrontNode = bridge.transform.position;
        posFrontNode.z = 0.0f;
        Vector3 posBackNode = bridge.transform.position;
        posBackNode.z = 20.0f;

        front = FindNodeFromPosition(posFrontNode);
        back = FindNodeFromPosition(posBackNode);

        if (front == null)
        {
            ++posFrontNode.y;
            front = FindNodeFromPosition(posFrontNode);
        }
        if (front == null)
        {
            posFrontNode.y -= 2;
            front = FindNodeFromPosition(posFrontNode);
        }


        if (back == null)
        {
            ++posBackNode.y;
            back = FindNodeFromPosition(posBackNode);
        }
        if (back == null)
        {
            posBackNode.y -= 2;
            back = FindNodeFromPosition(posBackNode);
        }

        if (front != null && back != null)
        {
            if (front.nodeKey != back.nodeKey)
            {
                if (front.binaryLinkIds.Contains(back.nodeKey))
                {
                    int key0 = front.binaryLinkIds.IndexOf(back.nodeKey);
                    int key1 = back.binaryLinkIds.IndexOf(front.nodeKey);
                    front.binaryLinkGO[key0].Add(FindNearerBridgeDetector(bridge.gameObject.transform.position, bridgeDetector0).gameObject);
                    back.binaryLinkGO[key1].Add(FindNearerBridgeDetector(bridge.gameObject.transform.position, bridgeDetector1).gameObject);
                }
                else
                {
                    front.binaryLinkIds.Add(back.nodeKey);
                    back.binaryLinkIds.Add(front.nodeKey);
                    front.binaryLinkGO.Add(new List<GameObject>());
                    back.binaryLinkGO.Add(new List<GameObject>());
                    front.binaryLinkGO[front.binaryLinkGO.Count - 1].Add(FindNearerBridgeDetector(bridge.gameObject.transform.position, bridgeDetector0).gameObject);
                    back.binaryLinkGO[back.binaryLinkGO.Count - 1].Add(FindNearerBridgeDetector(bridge.gameObject.transform.position, bridgeDetector1).gameObject);
                }
            }
        }
        else
        {
            Debug.LogError("Bridge --> " + bridge.name + " could not be linked by NavMesh " + bridge.transform.position + " :: Front found ?" + (front != null) + " :: Back found ?" + (back != null));
        }
    }

    /// <summary>
    /// Nearest detector by x/y distance. It starts from index 0, so it needs at least one detector,
    /// and it keeps the earlier detector on ties.
    /// </summary>
    private BridgeDetector FindNearerBridgeDetector(Vector3 position, BridgeDetector[] bridgeDetectors)
    {
        BridgeDetector nearest = bridgeDetectors[0];
        Vector2 curPos = new Vector2(position.x, position.y);
        for (int i = 1; i < bridgeDetectors.Length; i++)
        {
            Vector2 nearestPos = new Vector2(nearest.transform.position.x, nearest.transform.position.y);
            Vector2 candidatePos = new Vector2(bridgeDetectors[i].transform.position.x, bridgeDetectors[i].transform.position.y);
            if (Vector2.Distance(curPos, nearestPos) > Vector2.Distance(curPos, candidatePos))
            {
                nearest = bridgeDetectors[i];
            }
        }

        return nearest;
    }

    /////////////////////////////////////////////////
    /////////////////   TOOLS  /////////////
    /////////////////////////////////////////////////


    public void ForceLoadLevel(string navMeshFileName)
    {
        Debug.Log("ForceLoadLevel " + navMeshFileName);
         
        // Setting phase1 makes NewCompassActive true, the mode OnLoadLevel requires.
        CurrentCompassMode = CompassMode.phase1;
        
        LevelName = navMeshFileName.Replace(".xml", string.Empty).Substring((navMeshFileName.IndexOf(NAVMESH_PREFIX) + 1));
        // Reads the file from disk, with external resolution turned off, instead of taking the
        // asset bundle route of OnLoadLevel.
        XmlTextReader xmlReader = new System.Xml.XmlTextReader(navMeshFileName);
        xmlReader.XmlResolver = null;
        System.Xml.XmlDocument doc = new XmlDocument();
        doc.Load(xmlReader);
        Debug.Log("Loading the NavMesh file...");

        // The first entry whose non-empty substring occurs in the file name sets
        // CurrentNavMeshType; when none matches, the previous type stays.
        foreach (KeyValuePair<NavMeshType, string> kp in navigationTypeToSignature)
        {
            if (kp.Value != String.Empty)
            {
                if (navMeshFileName.Contains(kp.Value))
                {
                    CurrentNavMeshType = kp.Key;
                    break;
                }
            }
        }
        
        ParseXML(doc);
        xmlReader.Close();
    }


    /// <summary>
    /// Records an edited cell in NewlyAddedPoints only, with plane 0 or 1. Unlike Node.AddPoint it
    /// overwrites the stored value, and it changes neither the nodes nor the cell index.
    /// </summary>
    public void AddPoint(int x, int y, int plane, byte access)
    {
        if (!NewlyAddedPoints[plane].ContainsKey(x))
        {
            NewlyAddedPoints[plane].Add(x, new Dictionary<int, byte>());
        }
        if (NewlyAddedPoints[plane][x].ContainsKey(y))
        {
            NewlyAddedPoints[plane][x][y] = access;
        }
        else
        {
            NewlyAddedPoints[plane][x].Add(y, access);
        }
    }
    /// <summary>
    /// Removes the cell from the node indexed at that position and from the edited points. plane *
    /// 20 gives a z that FindNodeFromPosition maps back to the same plane.
    /// </summary>
    public void RemovePoint(int x, int y, int plane)
    {
        Node n = FindNodeFromPosition(new Vector3(x, y, plane * 20));
        if (n != null)
        {
            n.RemovePoint(x, y);
        }
        if (NewlyAddedPoints[plane].ContainsKey(x))
        {
            NewlyAddedPoints[plane][x].Remove(y);
        }

    }

    /// <summary>
    /// Exports every node cell, then every edited cell, as string rows of plane, x, y and access
    /// value. Cells marked as manually added get two extra fields taken from another cell of the
    /// same node.
    /// </summary>
    public List<string[]> GetNewLines()
    {
        List<string[]> lines = new List<string[]>();
        foreach (KeyValuePair<int, Node> dkp in _nodeList)
        {
            Node node = dkp.Value;
            foreach (KeyValuePair<int, Dictionary<int, byte>> kpx in node.accessiblePoint)
            {
                foreach (KeyValuePair<int, byte> kpy in kpx.Value)
                {
                    if (node.manualyAddedPoint.ContainsKey(kpx.Key) && node.manualyAddedPoint[kpx.Key].Contains(kpy.Key))
                    {
                        // Only the first row that has more than one cell, or is not this cell's
                        // row, is examined, and its first cell with a different x and y is used.
                        // If that row is this cell's own, no cell passes and both fields stay
                        // Int32.MinValue.
                        int lastKeyOfLine = Int32.MinValue;
                        int lastKeyOfColumn = Int32.MinValue;
                        foreach (int keyOfLine in node.accessiblePoint.Keys)
                        {

                            if (node.accessiblePoint[keyOfLine].Count > 1 || keyOfLine != kpx.Key)
                            {
                                foreach (int keyOfColumn in node.accessiblePoint[keyOfLine].Keys)
                                {
                                    if (keyOfLine != kpx.Key && kpy.Key != keyOfColumn)
                                    {
                                        lastKeyOfLine = keyOfLine;
                                        lastKeyOfColumn = keyOfColumn;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        lines.Add(new string[] { node.plane.ToString(),kpx.Key.ToString(), kpy.Key.ToString(), kpy.Value.ToString(), lastKeyOfLine.ToString(), lastKeyOfColumn.ToString() });
                    }
                    else
                    {
                        lines.Add(new string[] { node.plane.ToString(),kpx.Key.ToString(), kpy.Key.ToString(), kpy.Value.ToString() });
                    }
                }
            }
        }

        for (int planeIndex = 0; planeIndex < 2;planeIndex++ )
        {
            foreach (KeyValuePair<int, Dictionary<int, byte>> kpx in NewlyAddedPoints[planeIndex])
            {
                foreach (KeyValuePair<int, byte> kpy in kpx.Value)
                {
                    lines.Add(new string[] { planeIndex.ToString(), kpx.Key.ToString(), kpy.Key.ToString(), kpy.Value.ToString() });
                }
            }
        }


        return lines;
    }
    #region A*

    /// <summary>
    /// Update compares _inNodeTarget and the last player cell with the current values to decide
    /// whether to rerun the in-node A*.
    /// </summary>
    GameObject _inNodeTarget;
    int _playerLastPositionX;
    int _playerLastPositionY;
    /// <summary>
    /// Values 0 and 1 match Node.plane, which ShowPlane is compared with in the gizmos.
    /// </summary>
    public enum Plane
    {
       plane0 = 0,
       plane1
    }
    #endregion
}
