/*
 * Describes a contact group and compares groups field by field. The list overload treats null and
 * empty lists as equal. It then compares lists of the same length position by position with the
 * single-group overload, so order matters. IsValueEmptyOrNull reuses that comparison against a
 * freshly built Group to find groups whose fields are all still at their defaults.
 */
using System;
using System.Collections.Generic;
using PCSuitLibary.Properties;

namespace PCSuitLibary.DataStruct
{
    public class Group : IDAttribute
    {
        public string name;
        public string system_id;
        public string should_sync;
        public string account_name;
        public string account_type;
        public string color_rgb;

        public static bool ValueEquals(List<Group> itemA, List<Group> itemB)
        {
            if (itemA == null && itemB == null) {
                return true;
            }

            // A null list and an empty list count as equal in either order. A null list against a
            // non-empty one falls through to false.
            if (itemA == null && (itemB != null && itemB.Count == 0)) {
                return true;
            }

            if (itemB == null && (itemA != null && itemA.Count == 0)) {
                return true;
            }

            if (itemA == null || itemB == null) {
                return false;
            }

            // Items are matched by index, so [A, B] and [B, A] compare unequal.
            if (itemA.Count == itemB.Count) {
                for (int i = 0; i < itemA.Count; i++) {
                    Group a = itemA[i];
                    Group b = itemB[i];
                    if (!ValueEquals(a,b)) {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public static bool ValueEquals(Group itemA, Group itemB){
            if (itemA == null && itemB == null) {
                return true;
            }

            if (itemA == null || itemB == null) {
                return false;
            }

            // _id is inherited from IDAttribute; all seven fields must match for the groups to be
            // equal.
            if (itemA._id == itemB._id
                && itemA.name == itemB.name
                && itemA.system_id == itemB.system_id
                && itemA.should_sync == itemB.should_sync
                && itemA.account_name == itemB.account_name
                && itemA.account_type == itemB.account_type
                && itemA.color_rgb == itemB.color_rgb
                ) {
                return true;
            }

            return false;
        }

        public static bool IsValueEmptyOrNull(Group item)
        {
            if (item == null) {
                return true;
            }

            // The new Group carries the defaults of its fields and IDAttribute, so an item matches
            // only if every compared field still equals those defaults.
            Group emptyItem = new Group();
            return ValueEquals(item, emptyItem);

        }
    }
}
