using System.Collections.Generic;
using Realms;

namespace VallaNix
{
    // This type is never used yet... in the plan is to do activity support on a row / dropplace level instead of the whole route / page
    // the tasks on page and drop page must be combined to get a full estimate for deliveryplaces, if the tasks have effect on a drop place with id
    // currently for some types we do have dropplaceid set, but they are no longer sent in the tasks instead the tasks now contain a combination of
    // name + address + zip
    // to be able to merge anyway, server sends a drop page for earch driver route, where all task are merged by a key and is assigned an ID... 
    // in a simple case it could be the same Id as the dropplace within the tasks of that drop place
    // confusing I know...
    [RealmClass]
    public class RealmDrop : RealmObject
    {
        /// <summary>
        /// An id given by the server for each merged drop key, which may or may not equal a task's
        /// drop place id.
        /// </summary>
        public long DropPlaceID { get; set; }

        /// <summary>
        /// Pairs hold task ids as numbers, so they must be rewritten whenever task ids change, as
        /// is done for the route's pairs.
        /// </summary>
        public IList<RealmTaskPair> TaskPairs { get; }
    }
}
