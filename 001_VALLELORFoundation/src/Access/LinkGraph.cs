using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// A class used to represent a set of links.
    /// </summary>
    public class LinkGraph
    {
        /// <summary>
        /// Links and nodes are only ever appended, never removed. Their positions in m_links and
        /// m_nodes therefore stay valid for the life of the graph, and every Node stores these
        /// positions rather than references.
        /// </summary>
        private List<IServiceProvider> m_links = new List<IServiceProvider>();
        private List<Node> m_nodes = new List<Node>();

        /// <summary>
        /// Adds a new link to the link graph. This automatically adds the transmitter and receiver to the set of potential nodes, too.
        /// </summary>
        /// <param name="link">The link (of type <see cref="ILinkService"/>) to add to the link graph.</param>
        /// <exception cref="ServiceNotAvailableException">thrown when the link does not provide <see cref="ILinkService"/>.</exception>
        /// <exception cref="PropertyInvalidException">thrown when the transmitter or receiver of the link is null.</exception>
        public void AddLink(IServiceProvider link)
        {
            // There is no duplicate check. Adding the same link again stores it a second time with
            // a second set of edges, so callers that need one entry per link can test Contains
            // first.
            ILinkService linkService = link.GetService(typeof(ILinkService)) as ILinkService;

            if (linkService == null)
            {
                throw new ServiceNotAvailableException(typeof(ILinkService), link);
            }

            IServiceProvider transmitter = linkService.Transmitter;
            if (transmitter == null)
            {
                throw new PropertyInvalidException("Transmitter", PropertyInvalidException.PropertyCannotBeNull);
            }
            IServiceProvider receiver = linkService.Receiver;
            if (receiver == null)
            {
                throw new PropertyInvalidException("Receiver", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Taken before the Add, so it is the position the new link lands at.
            int newLinkIndex = m_links.Count;
            m_links.Add(link);

            Node transmitterNode = null;
            int transmitterNodeIndex = -1;
            Node receiverNode = null;
            int receiverNodeIndex = -1;

            // Nodes are matched by reference, never by Equals, so two equal but distinct objects
            // become separate nodes.
            for (int i = 0; i < m_nodes.Count; i++)
            {
                Node node = m_nodes[i];
                if (ReferenceEquals(node.NodeObject, transmitter))
                {
                    transmitterNode = node;
                    transmitterNodeIndex = i;
                }
                if (ReferenceEquals(node.NodeObject, receiver))
                {
                    receiverNode = node;
                    receiverNodeIndex = i;
                }
            }

            // A missing transmitter is appended before a missing receiver. Each index is read from
            // Count just before its own Add, so it matches that node's position.
            if (transmitterNode == null)
            {
                transmitterNodeIndex = m_nodes.Count;
                transmitterNode = new Node {NodeObject = transmitter};
                m_nodes.Add(transmitterNode);
            }
            if (receiverNode == null)
            {
                receiverNodeIndex = m_nodes.Count;
                receiverNode = new Node {NodeObject = receiver};
                m_nodes.Add(receiverNode);
            }

            // The lists are kept in pairs: OutboundLinks[i] goes to TargetNodes[i], and
            // InboundLinks[j] comes from SourceNodes[j]. Both path searches rely on this pairing,
            // so these adds must stay together and in step.
            transmitterNode.OutboundLinks.Add(newLinkIndex);
            transmitterNode.TargetNodes.Add(receiverNodeIndex);
            receiverNode.InboundLinks.Add(newLinkIndex);
            receiverNode.SourceNodes.Add(transmitterNodeIndex);
        }

        /// <summary>
        /// Finds the shortest chain of links connecting two nodes.
        /// </summary>
        /// <param name="initial">The first node in the chain.</param>
        /// <param name="final">The last node in the chain.</param>
        /// <param name="direction">An enumeration representing the direction we can travel along links.</param>
        /// <returns>The shortest chain of links connecting the two nodes. If no such chain exists, null is returned.</returns>
        public LinkPath FindShortestPath(IServiceProvider initial, IServiceProvider final, LinkGraphDirection direction)
        {
            int initialNode = m_nodes.FindIndex(node => ReferenceEquals(node.NodeObject, initial));
            int finalNode = m_nodes.FindIndex(node => ReferenceEquals(node.NodeObject, final));
            if (initialNode < 0 || finalNode < 0)
            {
                return null;
            }
            // An object connected to itself by zero links gives an empty path, not null.
            if (initialNode == finalNode)
            {
                return new LinkPath();
            }

            Queue<int> queue = new Queue<int>();
            int[] parents = new int[m_nodes.Count]; // values will be 0 for nodes that haven't been visited. The parent of an unvisited node will also be 0. Otherwise for any node k, parents[k] - 1 = the node that first connected to node k.
            // The start node is its own parent. This marks it visited and is the stop condition in
            // GetPathFromParents: with initialNode 3, parents[3] is 4 and 4 - 1 == 3.
            parents[initialNode] = initialNode + 1;

            // Breadth-first order means the first time finalNode is discovered it is reached by
            // the fewest links. Testing at discovery rather than at dequeue returns earlier
            // without changing the length.
            queue.Enqueue(initialNode);
            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                Node node = m_nodes[current];

                if (direction == LinkGraphDirection.Any || direction == LinkGraphDirection.Transmit)
                {
                    for (int i = 0; i < node.TargetNodes.Count; i++)
                    {
                        int target = node.TargetNodes[i];
                        if (parents[target] == 0)
                        {
                            parents[target] = current + 1;
                            if (target == finalNode)
                            {
                                return GetPathFromParents(parents, target);
                            }
                            else
                            {
                                queue.Enqueue(target);
                            }
                        }
                    }
                }
                // With Any, links are crossed in both directions, so a chain may mix forward and
                // backward links.
                if (direction == LinkGraphDirection.Any || direction == LinkGraphDirection.Receive)
                {
                    for (int i = 0; i < node.SourceNodes.Count; i++)
                    {
                        int source = node.SourceNodes[i];
                        if (parents[source] == 0)
                        {
                            parents[source] = current + 1;
                            if (source == finalNode)
                            {
                                return GetPathFromParents(parents, source);
                            }
                            else
                            {
                                queue.Enqueue(source);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks from finalNode back to the self-parented start node. For each step it looks for a
        /// link from the parent to the current node first, then for one into the parent from it.
        /// When parallel links join the pair, IndexOf picks the one added first. A parent with
        /// neither means the parents array is inconsistent.
        /// </summary>
        private LinkPath GetPathFromParents(int[] parents, int finalNode)
        {
            List<IServiceProvider> reversedList = new List<IServiceProvider>();

            int parent;
            int current = finalNode;
            while (current != parents[current] - 1)
            {
                parent = parents[current] - 1;
                Node node = m_nodes[parent];
                int index = node.TargetNodes.IndexOf(current);
                if (index >= 0)
                {
                    reversedList.Add(m_links[node.OutboundLinks[index]]);
                }
                else
                {
                    index = node.SourceNodes.IndexOf(current);
                    if (index < 0)
                    {
                        throw new System.InvalidOperationException(CoreLocalization.InvalidLinkGraphParent);
                    }
                    reversedList.Add(m_links[node.InboundLinks[index]]);
                }
                current = parent;
            }

            // Collected from the end backwards, so reversed to run from the initial object.
            reversedList.Reverse();
            return new LinkPath(reversedList);
        }

        /// <summary>
        /// Finds all the chains of links connecting two nodes.
        /// </summary>
        /// <param name="initial">The first node in the chain.</param>
        /// <param name="final">The last node in the chain.</param>
        /// <param name="direction">An enumeration representing the direction we can travel along links.</param>
        /// <returns>An array of all the chains connecting the two nodes. If no chain exists, an empty array is returned.</returns>
        public LinkPath[] FindAllPaths(IServiceProvider initial, IServiceProvider final, LinkGraphDirection direction)
        {
            // int.MaxValue leaves the length unbounded.
            return FindAllPaths(initial, final, direction, int.MaxValue);
        }

        /// <summary>
        /// Finds all the chains of links connecting two nodes.
        /// </summary>
        /// <param name="initial">The first node in the chain.</param>
        /// <param name="final">The last node in the chain.</param>
        /// <param name="direction">An enumeration representing the direction we can travel along links.</param>
        /// <param name="maximumLength">The maximum number of contiguous links along any single link path.</param>
        /// <returns>An array of all the chains connecting the two nodes. If no chain exists, an empty array is returned.</returns>
        public LinkPath[] FindAllPaths(IServiceProvider initial, IServiceProvider final, LinkGraphDirection direction, int maximumLength)
        {
            int initialNode = m_nodes.FindIndex(node => ReferenceEquals(node.NodeObject, initial));
            int finalNode = m_nodes.FindIndex(node => ReferenceEquals(node.NodeObject, final));
            if (initialNode < 0 || finalNode < 0)
            {
                return new LinkPath[0];
            }

            // Iterative depth-first search. For each node on dfsStack, indexStack holds the next
            // edge number to try. Edge numbers below OutboundLinks.Count are outbound links;
            // higher numbers are inbound links offset by OutboundLinks.Count.
            List<LinkPath> nonSimplePaths = new List<LinkPath>();
            Stack<int> dfsStack = new Stack<int>();
            Stack<int> indexStack = new Stack<int>();
            bool[] visited = new bool[m_nodes.Count];
            visited[initialNode] = true;
            dfsStack.Push(initialNode);
            indexStack.Push(0);
            while (dfsStack.Count > 0)
            {
                // You can think of this like walking downhill through a field. The next node we visit is based on what's next on the list of all the edges.
                // But if we find one (the destination) then we don't go back anymore. If we get stuck, we back up until there's a new "low spot" we can check.

                int currentNode = dfsStack.Peek();
                Node node = m_nodes[currentNode];
                int numEdgesToCheck;
                if (direction == LinkGraphDirection.Transmit)
                {
                    numEdgesToCheck = node.TargetNodes.Count;
                }
                else if (direction == LinkGraphDirection.Receive)
                {
                    numEdgesToCheck = node.OutboundLinks.Count + node.SourceNodes.Count;
                }
                else
                {
                    numEdgesToCheck = node.TargetNodes.Count + node.SourceNodes.Count;
                }

                // The incremented value is pushed back before the edge is followed, so the stacked
                // value is one past the edge taken from that node. The path builder below
                // subtracts 1 to recover it.
                int stackedEdgeIndex = indexStack.Pop();
                if (direction == LinkGraphDirection.Receive && stackedEdgeIndex < node.OutboundLinks.Count)
                {
                    stackedEdgeIndex = node.OutboundLinks.Count;
                }
                if (stackedEdgeIndex < numEdgesToCheck)
                {
                    indexStack.Push(stackedEdgeIndex + 1);
                    int nextNode;
                    if (stackedEdgeIndex < node.OutboundLinks.Count)
                    {
                        int linkIndex = node.OutboundLinks[stackedEdgeIndex];
                        int targetIndex = node.TargetNodes[stackedEdgeIndex];
                        nextNode = targetIndex;
                    }
                    else
                    {
                        int linkIndex = node.InboundLinks[stackedEdgeIndex - node.OutboundLinks.Count];
                        int sourceIndex = node.SourceNodes[stackedEdgeIndex - node.OutboundLinks.Count];
                        nextNode = sourceIndex;
                    }

                    // Nodes already on the current path are skipped, so no path repeats a node and
                    // cycles cannot loop forever.
                    if (!visited[nextNode])
                    {
                        // The final node is never pushed. A path stops the first time it reaches
                        // it, and a different last link into it gives a separate path.
                        if (nextNode == finalNode)
                        {
                            LinkPath newNonSimplePath = new LinkPath();
                            // Stack<T>.ToArray returns the top first, so both arrays are read from
                            // the end to list links from the initial object outward. The two
                            // stacks have equal depth here, so element i of each belongs to the
                            // same node.
                            int[] nodeStack = dfsStack.ToArray();
                            int[] indexNodeStack = indexStack.ToArray();
                            for (int i = nodeStack.Length-1; i >=0; i--)
                            {
                                Node nodeInStack = m_nodes[nodeStack[i]];
                                int indexInStack = indexNodeStack[i]-1;
                                int linkIndex;
                                if (indexInStack < nodeInStack.OutboundLinks.Count)
                                {
                                    linkIndex = nodeInStack.OutboundLinks[indexInStack];
                                }
                                else
                                {
                                    linkIndex = nodeInStack.InboundLinks[indexInStack - nodeInStack.OutboundLinks.Count];
                                }
                                IServiceProvider link = m_links[linkIndex];
                                newNonSimplePath.Add(link);
                            }
                            nonSimplePaths.Add(newNonSimplePath);
                        }
                        else
                        {
                            // With k nodes on the path, the next node is reached by k links and a
                            // final hop adds one more. Pushing only while k - 1 < maximumLength -
                            // 1 caps paths at maximumLength links: with 2, the start pushes a
                            // neighbour and that neighbour pushes nothing.
                            int nextSize = dfsStack.Count-1; // current size of path list, not counting next node (because of depth-first, this path list will

                            // only ever have fewer nodes than the maximum length - a fact we mustn't change)
                            if (nextSize < maximumLength - 1)
                            {
                                visited[nextNode] = true;
                                dfsStack.Push(nextNode);
                                indexStack.Push(0);
                            }
                        }
                    }
                }
                else
                {
                    // we've checked every edge here and not found a destination node or a new visited node, so we can time to "move out"
                    visited[currentNode] = false;
                    // With the flag cleared above, this node can appear on later paths reached by
                    // other routes. The start node is popped last, which ends the loop.
                    dfsStack.Pop();
                }
            }
            // List<T>.Sort is not stable, so paths of equal length come out in no guaranteed
            // order.
            nonSimplePaths.Sort((x, y) => x.Count.CompareTo(y.Count));

            return nonSimplePaths.ToArray();
        }

        /// <summary>
        /// Finds all the links pointing to or leaving from a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="direction">An enumeration representing the direction we can travel along links.</param>
        /// <returns>An array of all the connected links. Returns and empty array if the node has no connections.</returns>
        public IServiceProvider[] FindAllLinksAtNode(IServiceProvider node, LinkGraphDirection direction)
        {
            // Unlike the path searches, an unknown object here is an error rather than an empty
            // result.
            int nodeIndex = m_nodes.FindIndex(testNode => ReferenceEquals(testNode.NodeObject, node));
            if (nodeIndex < 0)
            {
                throw new DataUnavailableException(CoreLocalization.LinkGraphReferenceError);
            }
            // This list holds InboundLinks, where the node is the receiver, and is what Receive
            // returns. receivedLinks holds OutboundLinks and is what Transmit returns.
            List<IServiceProvider> transmittedLinks = new List<IServiceProvider>();
            foreach (int linkIndex in m_nodes[nodeIndex].InboundLinks)
            {
                transmittedLinks.Add(m_links[linkIndex]);
            }

            List<IServiceProvider> receivedLinks = new List<IServiceProvider>();
            foreach (int linkIndex in m_nodes[nodeIndex].OutboundLinks)
            {
                receivedLinks.Add(m_links[linkIndex]);
            }

            if (direction == LinkGraphDirection.Receive)
            {
                return transmittedLinks.ToArray();
            }
            if (direction == LinkGraphDirection.Transmit )
            {
                return receivedLinks.ToArray();
            }

            // Any lists outbound links first, then inbound.
            receivedLinks.AddRange(transmittedLinks);
            return receivedLinks.ToArray();
        }

        /// <summary>
        /// Indicates if a link is already contained in the link graph.
        /// </summary>
        /// <param name="link">The link to test for membership.</param>
        /// <returns>True if the link is already in the graph. False otherwise.</returns>
        public bool Contains(IServiceProvider link)
        {
            // Matches links through their Equals, whereas nodes are matched by reference.
            return m_links.Contains(link);
        }

        /// <summary>
        /// One entry per distinct endpoint object. The index lists refer to positions in m_links
        /// and m_nodes.
        /// </summary>
        private class Node
        {
            public IServiceProvider NodeObject;
            public List<int> InboundLinks = new List<int>();
            public List<int> SourceNodes = new List<int>();
            public List<int> OutboundLinks = new List<int>();
            public List<int> TargetNodes = new List<int>();
        }
    }
}
