using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets components by x/z position for radius queries; rebuilt lazily when dirty.
/// </summary>
public class QuadTree<T> where T : Component
{
    // Leaf size must be bigger than or equal to 4 (4 == four children like there are in a quad tree)
    const int LeafSize = 8;

    struct Node
    {
        public int child00;
        public int child01;
        public int child10;
        public int child11;

        /// <summary>
        /// A byte; the split at LeafSize and the 10-level cap keep it small.
        /// </summary>
        public byte count;

        /// <summary>
        /// A List despite the name; emptied on reuse rather than reallocated.
        /// </summary>
        public List<T> linkedList;

        public void Add(T agent)
        {
            if (linkedList == null)
                linkedList = new List<T>();
            linkedList.Add(agent);
            count++;
        }

        // Distribute between 4 children
        public void Distribute(Node[] nodes, Rect r)
        {
            if (linkedList == null)
                return;
            Vector2 center = r.center;
            for (int i = 0; i < linkedList.Count; i++)
            {
                T agent = linkedList[i];
                if (agent.transform.position.x > center.x)
                {
                    // Tree y is world z; points exactly on a centre line go to the lower or left
                    // child.
                    if (agent.transform.position.z > center.y)
                        nodes[child11].Add(agent);
                    else
                        nodes[child10].Add(agent);
                }
                else
                {
                    if (agent.transform.position.z > center.y)
                        nodes[child01].Add(agent);
                    else
                        nodes[child00].Add(agent);
                }
            }

            // Agents now sit in the children, so this node holds none.
            linkedList.Clear();
            count = 0;
        }
    }

    /// <summary>
    /// Flat node pool; index 0 is the root, and a node whose child00 equals its own index is a
    /// leaf.
    /// </summary>
    Node[] nodes = new Node[32];
    int filledNodes = 1;

    LinkedList<T> allNodes = new LinkedList<T>();
    // Was the tree structure invalidated? Do we need to rebuild it?
    bool dirty = false;
    Rect bounds;

    void Reset()
    {
        // Marks only the root as an empty leaf; older nodes are reused by GetNodeIndex.
        nodes[0].count = 0;
        nodes[0].child00 = 0;
        if (nodes[0].linkedList != null)
        {
            nodes[0].linkedList.Clear();
        }
        filledNodes = 1;
    }

    void ReserveFour()
    {
        // Grows by doubling before four children are taken, so indices never run past the array.
        if (filledNodes + 4 >= nodes.Length)
        {
            var nds = new Node[nodes.Length * 2];
            for (int i = 0; i < nodes.Length; i++)
            {
                nds[i] = nodes[i];
            }
            nodes = nds;
        }
    }

    int GetNodeIndex()
    {
        if (nodes[filledNodes].linkedList != null)
            nodes[filledNodes].linkedList.Clear();

        nodes[filledNodes].count = 0;
        // A fresh node points to itself, marking it a leaf.
        nodes[filledNodes].child00 = filledNodes;
        filledNodes++;
        return filledNodes - 1;
    }

    void SetBounds(Rect r)
    {
        bounds = r;
    }

    public void SetDirty()
    {
        dirty = true;
    }

    void Rebuild()
    {
        dirty = false;

        // Wipes all buckets, then re-adds every agent within the new bounds.
        Reset();

        var node = allNodes.First;

        if (node == null)
            return;

        // Start with a very small square
        bounds = new Rect(node.Value.transform.position.x, node.Value.transform.position.z, 0, 0);
        int nNodes = 0;

        // Expand as necessary to contain all agents
        while (node != null)
        {
            Vector2 p = new Vector2(node.Value.transform.position.x, node.Value.transform.position.z);
            bounds = Rect.MinMaxRect(
                Mathf.Min(bounds.xMin, p.x),
                Mathf.Min(bounds.yMin, p.y),
                Mathf.Max(bounds.xMax, p.x),
                Mathf.Max(bounds.yMax, p.y)
                );
            node = node.Next;
            nNodes++;
        }

        SetBounds(bounds);

        node = allNodes.First;
        while (node != null)
        {
            Update(node.Value);
            node = node.Next;
        }
    }

    // Insert a new agent into the bucket
    public LinkedListNode<T> Insert(T agent)
    {
        // Mark the tree for a rebuild if the agent is outside the current bounding box
        Vector3 p = agent.transform.position;
        Vector2 p2 = new Vector2(p.x, p.z);

        // Outside bounds, only marks dirty; the agent is placed at the next rebuild or query.
        if (bounds.Contains(p2) == false)
        {
            SetDirty();
        }
        else
        {
            if (dirty)
                Rebuild();
            Update(agent);
        }

        // Keep the returned node; Remove needs it.
        var node = allNodes.AddLast(agent);
        return node;
    }

    void Update(T agent)
    {
        // Which node to insert this agent into
        int nodeIndex = 0;
        Rect nodeBounds = bounds;
        Vector2 agentPosition = new Vector2(agent.transform.position.x, agent.transform.position.z);

        int loop = 0;

        while (true)
        {
            loop++;
            if (nodes[nodeIndex].child00 == nodeIndex)
            {
                // We have found a leaf node, we can insert the agent into this node
                // Unless the number of agents is too large in which case we we will split the node
                if (nodes[nodeIndex].count < LeafSize || loop > 10)
                {
                    nodes[nodeIndex].Add(agent);
                    return;
                }
                else
                {
                    // Split the node by allocating 4 new nodes and distributing
                    // all the agents of this node among the new children nodes
                    var node = nodes[nodeIndex];

                    // Must run before GetNodeIndex; a grown array replaces nodes, which the
                    // write-back then targets.
                    ReserveFour();

                    node.child00 = GetNodeIndex();
                    node.child01 = GetNodeIndex();
                    node.child10 = GetNodeIndex();
                    node.child11 = GetNodeIndex();

                    nodes[nodeIndex] = node;

                    nodes[nodeIndex].Distribute(nodes, nodeBounds);
                }
            }

            // Find the child node that the agent is in and repeat the loop to insert it into that node instead
            // When the loop count reaches 10 we break and the node will always add it even if it would cause the size limit to be used.
            // This is done to avoid trying to split a node just because all the agents inside it are at the same position.
            //   No amount of splitting would fix that and it will just split until it reaches the maximum number of splits instead.
            if (nodes[nodeIndex].child00 != nodeIndex)
            {
                Vector2 center = nodeBounds.center;
                if (agentPosition.x > center.x)
                {
                    // Could be child 10 or child 11

                    if (agentPosition.y > center.y)
                    {
                        // Child 11
                        nodeIndex = nodes[nodeIndex].child11;
                        nodeBounds = Rect.MinMaxRect(center.x, center.y, nodeBounds.xMax, nodeBounds.yMax);
                    }
                    else
                    {
                        // Child 10
                        nodeIndex = nodes[nodeIndex].child10;
                        nodeBounds = Rect.MinMaxRect(center.x, nodeBounds.yMin, nodeBounds.xMax, center.y);
                    }
                }
                else
                {
                    // Could be child 00 or child 01

                    if (agentPosition.y > center.y)
                    {
                        // Child 01
                        nodeIndex = nodes[nodeIndex].child01;
                        nodeBounds = Rect.MinMaxRect(nodeBounds.xMin, center.y, center.x, nodeBounds.yMax);
                    }
                    else
                    {
                        // Child 00
                        nodeIndex = nodes[nodeIndex].child00;
                        nodeBounds = Rect.MinMaxRect(nodeBounds.xMin, nodeBounds.yMin, center.x, center.y);
                    }
                }
            }
        }
    }

    public void Remove(LinkedListNode<T> node)
    {
        // It's very important we only remove the agent that is stored in that node
        // Otherwise we could mess up the state of the tree and make it invalid.
        // A null reference exception at the next rebuild is quite likely to happen
        // if that was to occur.
        if (allNodes.Contains(node.Value))
            allNodes.Remove(node);
        // Removal only marks dirty; buckets still hold the agent until the next rebuild.
        SetDirty();
    }

    public void Clear()
    {
        allNodes.Clear();
        SetDirty();
    }

    /// <summary>
    /// Returns whole leaves touching the circle's bounding square, not a distance filter; results
    /// is appended to, not cleared.
    /// </summary>
    public void Query(Vector2 p, float radius, List<T> results)
    {
        if (dirty)
            Rebuild();
        QueryRec(0, p, radius, bounds, results);
    }

    void QueryRec(int i, Vector2 p, float radius, Rect r, List<T> results)
    {
        if (nodes[i].child00 == i)
        {
            // This is a leaf node
            if (nodes[i].linkedList != null)
            {
                for (int j = 0; j < nodes[i].linkedList.Count; j++)
                {
                    T agent = nodes[i].linkedList[j];
                    // Add it to the results list and continue
                    results.Add(agent);
                }
            }
        }
        else
        {
            Vector2 center = r.center;

            // There are 4 potential sides on each mid-point
            // Where the circle can intersect the plane
            // i.e
            //   x - radius < center.x
            //   x + radius > center.x
            //   z - radius < center.z
            //   z + radius > center.z
            if (p.x - radius < center.x)
            {
                if (p.y - radius < center.y)
                {
                    QueryRec(nodes[i].child00, p, radius, Rect.MinMaxRect(r.xMin, r.yMin, center.x, center.y), results);
                }
                if (p.y + radius > center.y)
                {
                    QueryRec(nodes[i].child01, p, radius, Rect.MinMaxRect(r.xMin, center.y, center.x, r.yMax), results);
                }
            }
            if (p.x + radius > center.x)
            {
                if (p.y - radius < center.y)
                {
                    QueryRec(nodes[i].child10, p, radius, Rect.MinMaxRect(center.x, r.yMin, r.xMax, center.y), results);
                }
                if (p.y + radius > center.y)
                {
                    QueryRec(nodes[i].child11, p, radius, Rect.MinMaxRect(center.x, center.y, r.xMax, r.yMax), results);
                }
            }
        }
    }
}
