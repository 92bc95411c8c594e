/*
 * Maps video format names to frame sizes: Add stores a Size under a name, and the indexer scans
 * the entries and returns 0×0 for an unknown name.
 */
using System.Collections;
using System.Drawing;

namespace Text2Video{
  public class FormatCollection : DictionaryBase{
    public Size this[string name]
    {
      get
      {
        IDictionaryEnumerator i = this.Dictionary.GetEnumerator();
	while(i.MoveNext()){
	  if((string)i.Key == name)
	    return (Size) i.Value;
	}
	return new Size(0,0);
      }
    }
    public void Add(string name, int width, int height){
      Dictionary.Add(name, new Size(width, height));
    }
  }
}
