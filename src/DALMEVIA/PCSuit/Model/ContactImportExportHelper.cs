/*
 * Holds the kinds of contact file that the import and export code accepts, plus small helpers over
 * a list of Group objects. InitGroups adds a group by name only when no entry already has that
 * name, and it creates the list when the list is null. The two lookups scan by _id and return the
 * first match's name or system_id, or null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit.Model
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

        /// <summary>
        /// The list is passed by ref so that a null list can be replaced by a new one the caller
        /// sees. Matching is by exact, case-sensitive name, and a new Group gets only its name set.
        /// </summary>
        public static void InitGroups(ref List<Group> groups, string newGroupName)
        {
            bool bExisted = false;
            if (groups == null)
            {
                groups = new List<Group>();
            }
            foreach (Group group in groups)
            {
                if (newGroupName == group.name)
                {
                    bExisted = true;
                    break;
                }
            }
            if (!bExisted)
            {
                Group newGroup = new Group();
                newGroup.name = newGroupName;
                groups.Add(newGroup);
            }
        }

        public static string GetGroupNameFromID(List<Group> groupsList, string id)
        {
            if (groupsList != null)
            {
                foreach (Group pair in groupsList)
                {
                    if (pair._id == id)
                    {
                        return pair.name;
                    }
                }
            }
            return null;
        }

        public static string GetGroupSystemIDFromID(List<Group> groupsList, string id)
        {
            if (groupsList != null)
            {
                foreach (Group pair in groupsList)
                {
                    if (pair._id == id)
                    {
                        return pair.system_id;
                    }
                }
            }
            return null;
        }
    }
}
