/*
 * Holds a story's cast together with its direction, a list of lists of story block items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class PreparedStory
{
   public StoryCast cast { get; set; }
   public List<List<StoryBlockItem>> direction { get; set; }
}
