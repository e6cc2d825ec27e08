using System;
using System.Collections.Generic;

namespace Rapid.Sprites
{
    /// <summary>
    /// The ICollection part: the sprite types are held by the loaded sheets, in load order.
    /// </summary>
    public partial class SpriteDatabase
    {
        /// <summary>
        /// Adds the type to the sheet that owns it (Find sees it when that sheet is loaded here).
        /// </summary>
        public void Add(SpriteType item)
        {
            if (item == null || item.Sheet == null)
                throw new Exception("Can't add a sprite type without a sheet.");
            
            item.Sheet.SpriteTypes.Add(item);
        }
        
        public bool Remove(SpriteType item)
        {
            if (item == null || item.Sheet == null)
                return false;
            
            return item.Sheet.SpriteTypes.Remove(item);
        }
        
        /// <summary>
        /// Drops every loaded sheet, and with them their sprite types.
        /// </summary>
        public void Clear()
        {
            if (_sheets != null)
                _sheets.Clear();
        }
        
        public void CopyTo(SpriteType[] array, int arrayIndex)
        {
            foreach (SpriteType type in this)
                array[arrayIndex++] = type;
        }
        
        public IEnumerator<SpriteType> GetEnumerator()
        {
            if (_sheets == null)
                yield break;
            
            for (int s = 0; s < _sheets.Count; ++s)
            {
                List<SpriteType> types = _sheets[s].SpriteTypes;
                for (int i = 0; i < types.Count; ++i)
                    yield return types[i];
            }
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
