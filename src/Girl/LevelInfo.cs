/*
 * Keys both dictionaries by an int type, pairing a current level index with that type's list of
 * level definitions.
 */
using System.Collections.Generic;
namespace Girl
{
    public class LevelInfo
    {       
        public Dictionary<int, int> currLevelIdx { get; set; }      // <type,LevelIdx>

        public Dictionary<int, List<LevelDef>> LevelDatas { get; set; }
    }

}
