/*
 * Holds the speed graph's control points as PointF values in list order, identified by their
 * coordinates rather than by index. The PointF indexer finds or rewrites entries by value. Remove
 * refuses the first and last entries, so it cannot take away either end of the line.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Text2Video{
  public partial class PointCollection : CollectionBase{
    public PointF this[int i]
    {
      get {return (PointF)this.List[i]; }
      set {this.List[i] = value; }
    }
    /// <summary>
    /// IsFirstValue and IsLastValue read List[0] and List[Count-1], so they need a non-empty list.
    /// </summary>
    public bool IsFirstValue(PointF value){
      return(value == (PointF) List[0]);
    }
    public bool IsLastValue(PointF value){
      return(value == (PointF) List[Count-1]);
    }
    public bool IsLineEnd(PointF value){
      return(IsFirstValue(value) || IsLastValue(value));
    }
    /// <summary>
    /// Getting returns PointF.Empty when nothing matches; setting rewrites every entry equal to
    /// key, not just the first.
    /// </summary>
    public PointF this[PointF key]
    {
      get
      { 
        for(int i=0;i<Count;i++){
          if((PointF) this.List[i]==key)
            return this[i];
        }
        return PointF.Empty;
      }
      set{
        for(int i=0;i<Count;i++){
          if((PointF) this.List[i]==key)
            this.List[i]=value;
        }
      }
    }
    public int IndexOf(PointF value){
      return(List.IndexOf(value));
    }
    public void Insert(int index, PointF value){
      List.Insert(index, value);
    }
    public void Remove(PointF value){
      if(!(IsFirstValue(value) || IsLastValue(value)))
        List.Remove(value);
    }
    public bool Contains(PointF value){
      return(List.Contains(value));
    }
    public PointF Value(PointF value){
      return(value);
    }
    public PointF[] ToArray(){
      PointF[] array = new PointF[Count];
      List.CopyTo(array, 0);
      return array;
    }
  }
}
