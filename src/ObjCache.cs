/*
 * Pools reusable objects in a queue: Pop hands out a cached object or a new one, Push returns an
 * object to the pool, and each can run an optional callback.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace TelteLor{
  public class ObjCache<typeT>
  where typeT:new()
  {
    private Queue<typeT> cache_list=new Queue<typeT>();
    private UnityAction<typeT> actionPop;
    private UnityAction<typeT> actionPush;
    public ObjCache(UnityAction<typeT>  actionPop,UnityAction<typeT> actionPush){
      this.actionPop=actionPop;
      this.actionPush=actionPush;
    }

    /// <summary>
    /// An empty pool gives default for value types and a new instance for reference types.
    /// actionPop runs only on objects taken from the queue, not on newly created ones.
    /// </summary>
    public typeT Pop(){
      
      if(cache_list.Count==0){
        return  (default(typeT) != null) ? default(typeT) : new typeT();
       }
        typeT v=cache_list.Dequeue();
        if(actionPop!=null)
            actionPop.Invoke(v);
        return v;

     
    }

    public void Push(typeT obj){
      if(actionPush!=null)
            actionPush.Invoke(obj);
     cache_list.Enqueue(obj);

    }    
  }

}
