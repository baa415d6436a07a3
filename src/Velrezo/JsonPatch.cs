using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Velrezo
{
    /// <summary>
    /// Operation names for patch documents, kept lowercase as the patch format requires.
    /// </summary>
    public class JsonPatchOper {
        // Replace: Replace replaces a property with a new value.
        public static String Replace = "replace";
        
        // Add: Add will add a property with value.
        public static String Add = "add";
        
        // Remove: Remove removes a property.
        public static String Remove = "remove";
        
        // Test: Test is used to ensure property with value exists on the object
        public static String Test = "test";
        
        // Copy: Copy copies the value of `from` to `path`.
        public static String Copy = "copy";
        
        // Move: Move moves a property from `from` to `path`.
 
        public static String Move = "move";
     }
    
     public class JsonPatch
     {
         public JsonPatch() { }
     }
}
