/*
 * Holds a triangle, its three neighbouring nodes and a child array that Split replaces as a whole.
 */
namespace SymeLor.GeoMarketing.Shared
{
	class Node
	{
		public Triangle Triangle;

		public Node Neighbour1;
		public Node Neighbour2;
		public Node Neighbour3;

		/// <summary>
		/// Starting as an empty array lets callers loop over Next without a null check.
		/// </summary>
		public Node[] Next = new Node[0];
        

        public Node(Triangle triangle, Node n1, Node n2, Node n3)
        {
            Triangle = triangle;
            Neighbour1 = n1;
            Neighbour2 = n2;
            Neighbour3 = n3;
        }

        public void Split(Node[] nodes)
        {
            Next = nodes;
        }

	}
}
