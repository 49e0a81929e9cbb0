/*
 * First-in first-out queue of Unity objects on a doubly linked list: Push appends at the tail, Pop
 * removes from the head, and count tracks the length.
 */
using System.Collections;
using UnityEngine;

namespace TelteLor{
  public class Queue{
    private Element head;
    private Element tail;
    public int count;

    public Queue(){
      head = tail = null;
      count=0;
    }
    /// <summary>
    /// Walks from the head, so index 0 is the oldest element and the cost grows with the index.
    /// </summary>
    public UnityEngine.Object GetAt(int index){
      if(head == null) return null;
      Element ele=head;
      for(int i=0; i<index; ++i)
      {
        ele=ele.next;
      }
      return ele.value;
    }
    public void Push(UnityEngine.Object o){
      Element ele= new Element();
      ele.value=o;
      ele.prev=null;
      ele.next=null;
      if(head==null && tail==null){
        head=ele;
        tail=ele;
      }else{
        tail.next=ele;
        ele.prev=tail;
        tail=ele;
      }
      ++count;
    }
    public UnityEngine.Object  Pop(){
      if(head==null)return null;
      UnityEngine.Object obj = head.value;
      // With a single element, head and tail are the same node, so both are cleared to the empty
      // state that Push checks for.
      if(head==tail){
        head=tail=null;
      }else{
        head=head.next;
        head.prev=null;
      }
      --count;
      return obj;
    }

    public class Element
    {
      public UnityEngine.Object value;
      public Element prev;
      public Element next;
    }
  }
}
