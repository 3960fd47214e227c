// A doubly linked list whose items carry their own links (the call list keeps its calls in order).

namespace pelvovo.pbx
{
  class dlist_node
  {
    internal dlist_node prev;
    internal dlist_node next;
    /// <summary>
    /// The owner check lets remove ignore a node of another list or of none, so removing a node
    /// twice does nothing the second time.
    /// </summary>
    internal dlist owner;
  }

  class dlist
  {
    private dlist_node head;
    private dlist_node tail;

    internal void add_tail(dlist_node node)
    {
      node.owner = this;
      node.prev = tail;
      node.next = null;
      if (tail != null) tail.next = node; else head = node;
      tail = node;
    }

    internal void remove(dlist_node node)
    {
      if (node.owner != this) return;

      if (node.prev != null) node.prev.next = node.next; else head = node.next;
      if (node.next != null) node.next.prev = node.prev; else tail = node.prev;
      node.prev = node.next = null;
      node.owner = null;
    }

    /// <summary>
    /// Each remove moves head forward and clears the node's links, so the loop ends with every node
    /// detached.
    /// </summary>
    internal void Clear()
    {
      while (head != null) remove(head);
    }
  }
}
