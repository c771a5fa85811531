/*
 * Lists the contact import and export formats and provides helpers for a group list. One helper
 * adds a group by name only when no group already has that name. The others look up a group's name
 * or system id by its _id. Lookups scan the list in order and return the first match, or null when
 * the list is null or nothing matches.
 */
using System.Collections.Generic;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Properties;

namespace PCSuitLibary.Model.Contact
{
    public class ContactImportExportHelper
    {
        public enum Type
        {
            CSV_GMAIL_TO_OUTLOOK = 1,
            CSV_MS_OUTLOOK = 2,
            CSV_WINDOWS_MAIL = 3,
            CSV_NOKIA = 4,
            CSV_OTHERS = 5,
            VCard = 10,
            Invalid = -1
        }

        #region Group Part

        /// <summary>
        /// groups is passed by ref so that a null list can be replaced by a new one the caller then
        /// sees. The name match is exact and case-sensitive, and the added Group has only its name
        /// set.
        /// </summary>
        public static void InitGroups(ref List<Group> groups, string newGroupName)
        {
            bool isGroupNameExist = false;
            if (groups == null)
            {
                groups = new List<Group>();
            }
            foreach (Group g in groups)
            {
                if (newGroupName == g.name)
                {
                    isGroupNameExist = true;
                    break;
                }
            }
            if (!isGroupNameExist)
            {
                Group newG = new Group() {name = newGroupName};
                groups.Add(newG);
            }

        }

        /// <summary>
        /// Compares _id against id with ==, so a null id matches the first group whose _id is also
        /// null.
        /// </summary>
        public static string GetGroupNameFromID(List<Group> groupsList, string id)
        {
            if (groupsList != null)
            {
                foreach (Group group in groupsList)
                {
                    if (group._id == id)
                    {
                        return group.name;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does the same search as GetGroupNameFromID but returns system_id, so a matching group
        /// with a null system_id also gives null.
        /// </summary>
        public static string GetGroupSystemIDFromID(List<Group> groupsList, string id)
        {
            if (groupsList != null)
            {
                foreach (Group group in groupsList)
                {
                    if (group._id == id)
                    {
                        return group.system_id;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
