/*
 * Converts contacts and groups to and from CSV in several column layouts. On import, ImportCSV
 * picks a parser by layout (the OLEDB text driver for the two Outlook layouts, SplitCSVLine-based
 * line reading otherwise) to get a DataTable whose row 0 holds the header names. FillContactList
 * then turns every later row into a Contact, asking ContactsCSVFormats for the column groups and
 * types of each data kind. On export, CreateContactHeadTable, FillDataTableHead and
 * WriteContactListToFile build the header row and one row per contact through the same lookups,
 * then write quoted text. Names travel as space-joined text, notes, companies and addresses as
 * comma-joined text, and groups as ":::"-separated names.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using CoreUtils.Common;
using PCSuitLibary.DataStruct;
using Address = PCSuitLibary.DataStruct.Contact.Address;
using Company = PCSuitLibary.DataStruct.Contact.Company;
using Email = PCSuitLibary.DataStruct.Contact.Email;
using Group = PCSuitLibary.DataStruct.Group;
using GroupMember = PCSuitLibary.DataStruct.Contact.GroupMember;
using InstanceMessage = PCSuitLibary.DataStruct.Contact.InstanceMessage;
using Name = PCSuitLibary.DataStruct.Contact.Name;
using Note = PCSuitLibary.DataStruct.Contact.Note;
using Phone = PCSuitLibary.DataStruct.Contact.Phone;
using Type = PCSuitLibary.Model.Contact.ContactImportExportHelper.Type;

#endregion

namespace PCSuitLibary.Model.Contact
{
	using Contact = PCSuitLibary.DataStruct.Contact;

	/// <summary>
	/// Holds no fields; ImportCSV creates an instance only to reach the instance parse methods,
	/// while every export step is static.
	/// </summary>
	internal class ContactsCSV
	{
		#region Import CSV

		/// <summary>
		/// Appends parsed contacts to contactsList and may add groups to groupsList; a missing file
		/// or a parser failure leaves both lists as they were.
		/// </summary>
		public static void ImportCSV(Type type, string csvFilePath, ref List<Contact> contactsList,
			ref List<Group> groupsList)
		{
			if (!File.Exists(csvFilePath))
			{
				return;
			}

			DataTable dt = null;
			List<string> outHeadStrAry = null;
			if (type == Type.CSV_MS_OUTLOOK || type == Type.CSV_GMAIL_TO_OUTLOOK)
			{
				dt = ParseCSV(csvFilePath);
			}
			else
			{
				dt = ParseCSVByLine(csvFilePath, type, ref outHeadStrAry);

				if (type == Type.CSV_OTHERS)
				{
					// Init CSV headers
					ContactsCSVFormats.CSVOthers.GetInstance().SetHeaders(outHeadStrAry);
				}
			}

			// Both parsers log and return null on any exception, so a null table here means
			// nothing is imported.
			if (dt != null)
			{
				var contactCSV = new ContactsCSV();
				contactCSV.ReadFromData(dt, type, ref contactsList, ref groupsList);
			}
		}

		#region CSV Utils Function

		/// <summary>
		/// Builds a table with one column per header name of the export layout and a single row
		/// repeating those names, so the header line is written like any data row. Any layout not
		/// listed, such as CSV_OTHERS, throws NotSupportedException, which the catch below turns
		/// into null, and ExportCSV then writes nothing. Duplicate header names make Columns.Add
		/// throw and end the same way.
		/// </summary>
		private static DataTable CreateContactHeadTable(Type csvType)
		{
			string[] headerStrArray;
			try
			{
				headerStrArray = null;

				switch (csvType)
				{
					case Type.CSV_GMAIL_TO_OUTLOOK:
						headerStrArray = ContactsCSVFormats.GmailtoOutlook.Header;
						break;
					case Type.CSV_MS_OUTLOOK:
						headerStrArray = ContactsCSVFormats.MSOutLook.Header;
						break;
					case Type.CSV_WINDOWS_MAIL:
						headerStrArray = ContactsCSVFormats.WindowsMail.Header;
						break;
					case Type.CSV_NOKIA:
						headerStrArray = ContactsCSVFormats.Nokia.Header;
						break;
					default:
						throw new NotSupportedException();
				}

				DataTable dtHeader = null;
				if (headerStrArray != null)
				{
					dtHeader = new DataTable();

					foreach (var headItem in headerStrArray)
					{
						dtHeader.Columns.Add(headItem);
					}

					var newRow = dtHeader.NewRow();
					dtHeader.Rows.Add(newRow);

					for (var i = 0; i < headerStrArray.Length; i++)
					{
						newRow[i] = headerStrArray[i];
					}
				}

				return dtHeader;
			}
			catch (Exception ex)
			{
				LogEx.WARN("[Import]", ex.Message + ex.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Every column but the last becomes a quoted field and a comma, with CR and LF turned into
		/// spaces and quotes doubled; a null or empty cell becomes only a comma. Example: cells
		/// Ann, say "hi", empty give "Ann","say ""hi""", and a newline. The last column is written
		/// unquoted.
		/// </summary>
		private static void WriteContactListToFile(StreamWriter writer, DataTable data, string csvPath)
		{
			if (data != null)
			{
				foreach (DataRow dr in data.Rows)
				{
					for (var i = 0; i < data.Columns.Count - 1; i++)
					{
						if (dr[i] != null && dr[i].ToString() != "")
						{
							writer.Write("\"" + dr[i].ToString().Replace('\r', ' ').Replace('\n', ' ').Replace("\"", "\"\"") + "\",");
						}
						else
						{
							writer.Write(",");
						}
					}
					writer.Write(dr[data.Columns.Count - 1].ToString().Replace('\r', ' ').Replace('\n', ' ') +
								 Environment.NewLine);
				}
			}
		}

		/// <summary>
		/// Adds one row per contact and fills it kind by kind, skipping a kind the layout has no
		/// columns for. Name, note, company and address get only the first column group; phone,
		/// email and IM get all groups plus their type list so each value can be placed by its
		/// type.
		/// </summary>
		private static void FillDataTableHead(ref DataTable dtHead, Type csvType, List<Contact> contactsList,
			List<Group> groupsList)
		{
			if (contactsList != null)
			{
				ContactsCSVFormats.ItemIndexType item = null;
				DataRow newRow;
				foreach (var c in contactsList)
				{
					newRow = dtHead.NewRow();
					dtHead.Rows.Add(newRow);

					// Write CSV Name information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/name");
					if (item != null)
					{
						WriteDataRowName(ref newRow, item.index[0], c.name);
					}

					// Write CSV Note information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/note");
					if (item != null)
					{
						WriteDataRowNote(ref newRow, item.index[0], c.note);
					}

					// Write CSV Organization information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/organization");
					if (item != null)
					{
						WriteDataRowCompany(ref newRow, item.index[0], c.companies);
					}

					// Write CSV Address information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/postal-address_v2");
					if (item != null)
					{
						WriteDataRowAddress(ref newRow, item.index[0], c.addresses);
					}

					// Write CSV Phone information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/phone_v2");
					if (item != null)
					{
						WriteDataRowPhone(ref newRow, item.index, item.type, c.phones);
					}

					// Write CSV Email information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/email_v2");
					if (item != null)
					{
						WriteDataRowEmails(ref newRow, item.index, item.type, c.emails);
					}

					// Write CSV IM information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/im");
					if (item != null)
					{
						WriteDataRowIMs(ref newRow, item.index, item.type, c.ims);
					}

					// Write CSV Groups Member information
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/group_membership");
					if (item != null && item.index.Length > 0)
					{
						WriteDataRowGroupMember(ref newRow, item.index[0], groupsList, c.groupsMember);
					}
				}
			}
		}

		/// <summary>
		/// Row 0 is skipped because both parsers leave the header names there (ParseCSV reads with
		/// HDR=No). Every later row is added as a Contact, even one with no values.
		/// </summary>
		private void FillContactList(DataTable dt, Type csvType, ref List<Contact> contactsList,
			ref List<Group> groupsList)
		{
			ContactsCSVFormats.ItemIndexType item = null;

			for (var rowIndex = 1; rowIndex < dt.Rows.Count; rowIndex++)
			{
				var currentRow = dt.Rows[rowIndex];

				if (currentRow != null)
				{
					var contactItem = new Contact();
					// New contacts start unstarred and never contacted; the CSV layouts carry
					// neither value.
					contactItem.person = new Contact.Person {starred = "0", times_contacted = "0"};

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/name");
					if (item != null && item.index != null && item.index[0] != null)
					{
						ParseDataRowName(currentRow, item.index[0], ref contactItem.name);
					}

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/organization");
					if (item != null && item.index != null && item.index[0] != null)
					{
						ParseDataRowCompany(currentRow, item.index[0], ref contactItem.companies);
					}

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/postal-address_v2");
					// Each column group j is one slot with its own type item.type[j]; each slot
					// holding any value appends one Address to the same list.
					if (item != null && item.index != null)
					{
						for (var j = 0; j < item.index.Length; j++)
						{
							if (item.index[j] != null)
							{
								ParseDataRowAddress(currentRow, item.index[j], item.type[j], ref contactItem.addresses);
							}
						}
					}

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/phone_v2");
					// Each non-empty cell of each slot becomes its own Phone of that slot's type.
					if (item != null && item.index != null)
					{
						for (var j = 0; j < item.index.Length; j++)
						{
							if (item.index[j] != null)
							{
								ParseDataRowPhone(currentRow, item.index[j], item.type[j], ref contactItem.phones);
							}
						}
					}

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/email_v2");
					if (item != null && item.index != null)
					{
						for (var j = 0; j < item.index.Length; j++)
						{
							if (item.index[j] != null)
							{
								ParseDataRowEmails(currentRow, item.index[j], item.type[j], ref contactItem.emails);
							}
						}
					}

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/note");
					if (item != null && item.index != null)
					{
						for (var j = 0; j < item.index.Length; j++)
						{
							if (item.index[0] != null)
							{
								ParseDataRowNote(currentRow, item.index[0], ref contactItem.note);
							}
						}
					}

					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/im");
					if (item != null && item.index != null)
					{
						for (var j = 0; j < item.index.Length; j++)
						{
							if (item.index[j] != null)
							{
								ParseDataRowIMs(currentRow, item.index[j], item.type[j], ref contactItem.ims);
							}
						}
					}

					// A cell here may name several groups; ParseDataRowGroupMember splits it and
					// records the group names.
					item = ContactsCSVFormats.GetItemIndexType(csvType, "vnd.android.cursor.item/group_membership");
					if (item != null && item.index != null)
					{
						for (var j = 0; j < item.index.Length; j++)
						{
							if (item.index[j] != null)
							{
								ParseDataRowGroupMember(currentRow, item.index[j], ref contactItem.groupsMember,
									ref groupsList);
							}
						}
					}

					contactsList.Add(contactItem);
				}
			}
		}

		/// <summary>
		/// True when every listed cell is DBNull, and also for an empty index array. The parse
		/// methods use it so a kind with no values leaves the contact's field untouched instead of
		/// creating an empty object.
		/// </summary>
		private bool IsAllNull(DataRow data, int[] index)
		{
			var allNull = true;
			for (var i = 0; i < index.Length; i++)
			{
				if (data[index[i]] != DBNull.Value)
				{
					allNull = false;
					break;
				}
			}
			return allNull;
		}

		/// <summary>
		/// Sets name only when some column has a value; otherwise the reference passed in is kept
		/// as is.
		/// </summary>
		private void ParseDataRowName(DataRow data, int[] index, ref Name name)
		{
			if (!IsAllNull(data, index))
			{
				name = new Name();
				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						// Non-empty name columns are joined with single spaces. Example: "Ann",
						// DBNull, "Lee" becomes "Ann Lee". Exporting splits on spaces again and
						// puts the second of two parts back in the surname column.
						name.value = name.value + data[index[i]] + " ";
					}
				}

				if (name.value != null)
				{
					// Drops the separator added after the last part.
					name.value = name.value.TrimEnd(' ');
				}
			}
		}

		/// <summary>
		/// Parts beyond the column count are dropped: "Ann B C Lee" with three columns writes Ann,
		/// B and C.
		/// </summary>
		private static void WriteDataRowName(ref DataRow newRow, int[] index, Name name)
		{
			if (name != null && !string.IsNullOrEmpty(name.value))
			{
				// FirstName, MiddleName, SurName; a name of two parts has no middle name.
				var names = name.value.Split(' ');
				if (names.Length == 2 && index.Length == 3)
				{
					names = new[] { names[0], "", names[1] };
				}
				for (var i = 0; i < names.Length && i < index.Length; i++)
				{
					newRow[index[i]] = names[i];
				}
			}
		}

		/// <summary>
		/// Joins the non-empty note columns with commas, so "x", DBNull, "y" becomes "x,y".
		/// </summary>
		private void ParseDataRowNote(DataRow data, int[] index, ref Note note)
		{
			if (!IsAllNull(data, index))
			{
				note = new Note();
				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						note.value = note.value + data[index[i]] + ",";
					}
				}
				if (note.value != null)
				{
					note.value = note.value.TrimEnd(',');
				}
			}
		}

		/// <summary>
		/// Splits the note at commas and puts the pieces into the columns in order; pieces beyond
		/// the column count are dropped.
		/// </summary>
		private static void WriteDataRowNote(ref DataRow newRow, int[] index, Note note)
		{
			if (note != null && !String.IsNullOrEmpty(note.value))
			{
				var tmpStr = note.value.Split(',');
				for (var i = 0; i < tmpStr.Length && i < index.Length; i++)
				{
					newRow[index[i]] = tmpStr[i];
				}
			}
		}

		/// <summary>
		/// Replaces the company list with a one-element list whose name joins the non-empty columns
		/// with commas and whose type is 1, so "Acme", "Sales" becomes "Acme,Sales".
		/// </summary>
		private void ParseDataRowCompany(DataRow data, int[] index, ref List<Company> company)
		{
			if (!IsAllNull(data, index))
			{
				company = new List<Company>();
				var cpy = new Company();
				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						cpy.name = cpy.name + data[index[i]] + ",";
						cpy.type = 1;
					}
				}
				if (cpy.name != null)
				{
					cpy.name = cpy.name.TrimEnd(',');
				}
				company.Add(cpy);
			}
		}

		/// <summary>
		/// Each company name is split at commas into the columns in order, so each later company
		/// writes over the same columns starting from the first.
		/// </summary>
		private static void WriteDataRowCompany(ref DataRow newRow, int[] index, List<Company> company)
		{
			if (company != null && company.Count > 0)
			{
				for (var i = 0; i < company.Count; i++)
				{
					var cpy = company[i];
					if (cpy != null && !String.IsNullOrEmpty(cpy.name))
					{
						var tmpStr = cpy.name.Split(',');
						for (var j = 0; j < tmpStr.Length && i < index.Length && j < index.Length; j++)
						{
							newRow[index[j]] = tmpStr[j];
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends one Address per slot, joining its non-empty columns with commas. Empty columns
		/// leave no gap: "1 Main St", DBNull, "Springfield" becomes "1 Main St,Springfield", and on
		/// export those pieces fill the first two columns.
		/// </summary>
		private void ParseDataRowAddress(DataRow data, int[] index, int type, ref List<Address> address)
		{
			if (!IsAllNull(data, index))
			{
				if (address == null)
				{
					address = new List<Address>();
				}

				var tmpValue = new Address();
				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						tmpValue.addr = tmpValue.addr + data[index[i]] + ",";
						tmpValue.type = type;
					}
				}
				if (tmpValue.addr != null)
				{
					tmpValue.addr = tmpValue.addr.TrimEnd(',');
				}
				address.Add(tmpValue);
			}
		}

		/// <summary>
		/// All addresses are written over the first column group's columns in order, so a later
		/// address overwrites an earlier one.
		/// </summary>
		private static void WriteDataRowAddress(ref DataRow newRow, int[] index, List<Address> address)
		{
			if (address != null && address.Count > 0)
			{
				for (var i = 0; i < address.Count; i++)
				{
					var adr = address[i];
					if (adr != null && !String.IsNullOrEmpty(adr.addr))
					{
						var tmpStr = adr.addr.Split(',');
						for (var j = 0; j < tmpStr.Length && i < index.Length && j < index.Length; j++)
						{
							newRow[index[j]] = tmpStr[j];
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends one Phone per non-empty cell, all with the slot's type; the list is created only
		/// when some cell has a value.
		/// </summary>
		private void ParseDataRowPhone(DataRow data, int[] index, int type, ref List<Phone> phone)
		{
			if (!IsAllNull(data, index))
			{
				if (phone == null)
				{
					phone = new List<Phone>();
				}

				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						// A numeric cell from the OLEDB reader prints without exponent or trailing
						// zeros, so 5551234.0 gives "5551234"; a string cell comes back unchanged,
						// since strings ignore format strings.
						var tempPhone = new Phone {number = string.Format("{0:0.##}", data[index[i]]), @type = type};
						phone.Add(tempPhone);
					}
				}
			}
		}

		/// <summary>
		/// Picks the slot for a value of the given type and marks that entry int.MinValue so it is
		/// not picked again. The first pass looks for an unused entry equal to typeValue, the
		/// second for any unused one. Example: {1, 2, 3} and type 2 give 1, leaving {1, MIN, 3};
		/// another type 2 then gives 0.
		/// </summary>
		private static int GetPhoneTypeSequence(int[] sortArray, int typeValue)
		{
			if (sortArray != null && sortArray.Length > 0)
			{
				for (var i = 0; i < sortArray.Length; i++)
				{
					if (sortArray[i] == typeValue && sortArray[i] != int.MinValue)
					{
						sortArray[i] = int.MinValue;
						return i;
					}
				}

				for (var i = 0; i < sortArray.Length; i++)
				{
					if (sortArray[i] != int.MinValue)
					{
						sortArray[i] = int.MinValue;
						return i;
					}
				}

				// With every entry used, the last slot is chosen again; its columns take the value
				// only if one of them is still empty.
				return sortArray.Length - 1;
			}
			// A null or empty type list has no slot to offer.
			throw new ArgumentException("sortArray");
		}

		private static void WriteDataRowPhone(ref DataRow newRow, int[][] index, int[] type, List<Phone> phones)
		{
			if (phones != null && phones.Count > 0)
			{
				for (var i = 0; i < phones.Count; i++)
				{
					var phone = phones[i];
					// GetItemIndexType gives each contact its own item.type, and
					// GetPhoneTypeSequence marks entries used as it goes, so a second value of one
					// type goes to the next slot of that contact.
					var sequence = GetPhoneTypeSequence(type, phone.type);
					var writeIndex = index[sequence];

					// The value goes to the first still-empty column of the chosen slot; if all of
					// them are filled it is dropped.
					for (var k = 0; k < writeIndex.Length; k++)
					{
						if (newRow[writeIndex[k]] == DBNull.Value)
						{
							newRow[writeIndex[k]] = phone.number;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends one Email per non-empty cell, text unchanged, typed by the slot it came from.
		/// </summary>
		private void ParseDataRowEmails(DataRow data, int[] index, int type, ref List<Email> email)
		{
			if (!IsAllNull(data, index))
			{
				if (email == null)
				{
					email = new List<Email>();
				}

				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						var tempEmail = new Email {address = data[index[i]].ToString(), @type = type};
						email.Add(tempEmail);
					}
				}
			}
		}

		/// <summary>
		/// Same placement as WriteDataRowPhone: slot by type through GetPhoneTypeSequence, then the
		/// first empty column of that slot.
		/// </summary>
		private static void WriteDataRowEmails(ref DataRow newRow, int[][] index, int[] type, List<Email> emails)
		{
			if (emails != null && emails.Count > 0)
			{
				for (var i = 0; i < emails.Count; i++)
				{
					var email = emails[i];
					var sequence = GetPhoneTypeSequence(type, email.type);
					var writeIndex = index[sequence];

					for (var k = 0; k < writeIndex.Length; k++)
					{
						if (newRow[writeIndex[k]] == DBNull.Value)
						{
							newRow[writeIndex[k]] = email.address;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends one InstanceMessage per non-empty cell and stores the slot type in aux as "pre:"
		/// plus the number, so type 3 gives "pre:3".
		/// </summary>
		private void ParseDataRowIMs(DataRow data, int[] index, int type, ref List<InstanceMessage> ims)
		{
			if (!IsAllNull(data, index))
			{
				if (ims == null)
				{
					ims = new List<InstanceMessage>();
				}

				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						var tempEmail = new InstanceMessage {msg = data[index[i]].ToString(), aux = "pre:" + type};
						ims.Add(tempEmail);
					}
				}
			}
		}

		/// <summary>
		/// The slot comes from each message's type field through GetPhoneTypeSequence, and msg
		/// fills the first empty column of it.
		/// </summary>
		private static void WriteDataRowIMs(ref DataRow newRow, int[][] index, int[] type,
			List<InstanceMessage> ims)
		{
			if (ims != null && ims.Count > 0)
			{
				for (var i = 0; i < ims.Count; i++)
				{
					var email = ims[i];
					var sequence = GetPhoneTypeSequence(type, email.type);
					var writeIndex = index[sequence];

					for (var k = 0; k < writeIndex.Length; k++)
					{
						if (newRow[writeIndex[k]] == DBNull.Value)
						{
							newRow[writeIndex[k]] = email.msg;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends a GroupMember for each group name in the cells, keeping any members already
		/// present.
		/// </summary>
		private void ParseDataRowGroupMember(DataRow data, int[] index, ref List<GroupMember> member,
			ref List<Group> groupsList)
		{
			if (!IsAllNull(data, index))
			{
				if (member == null)
				{
					member = new List<GroupMember>();
				}
				for (var i = 0; i < index.Length; i++)
				{
					if (data[index[i]] != DBNull.Value)
					{
						var groups = data[index[i]].ToString();
						// Empty pieces are dropped and each piece is trimmed: "Friends ::: Work"
						// yields "Friends" and "Work".
						var tmpStr = groups.Split(new[] {":::"}, StringSplitOptions.RemoveEmptyEntries);
						if (tmpStr != null)
						{
							for (var j = 0; j < tmpStr.Length; j++)
							{
								var group = new GroupMember {group_id = tmpStr[j].Trim()};
								member.Add(group);
								// The trimmed group name is used as group_id and also handed to
								// InitGroups together with groupsList, which is passed by ref from
								// ImportCSV.
								ContactImportExportHelper.InitGroups(ref groupsList, tmpStr[j].Trim());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// j walks the members and i the columns; i moves only when a name is written. Members
		/// whose group system ID is "Contacts", or whose group has no name, take no column, and
		/// writing stops when the columns run out, so three named groups and two columns write only
		/// the first two.
		/// </summary>
		private static void WriteDataRowGroupMember(ref DataRow newRow, int[] index, List<Group> groupsList,
			List<GroupMember> members)
		{
			if (members != null && members.Count > 0)
			{
				for (int i = 0, j = 0; j < members.Count && i < index.Length; j++)
				{
					var member = members[j];
					if (ContactImportExportHelper.GetGroupSystemIDFromID(groupsList, member.group_id) ==
						"Contacts")
					{
						continue;
					}

					var groupName = ContactImportExportHelper.GetGroupNameFromID(groupsList, member.group_id);
					if (member != null && !String.IsNullOrEmpty(groupName))
					{
						newRow[index[i]] = groupName;
						i++;
					}
				}
			}
		}

		#endregion CSV Utils Function

		/// <summary>
		/// Delegates to FillContactList, which appends rather than replaces.
		/// </summary>
		private void ReadFromData(DataTable dt, Type csvType, ref List<Contact> contactsList,
			ref List<Group> groupsList)
		{
			FillContactList(dt, csvType, ref contactsList, ref groupsList);
		}

		/// <summary>
		/// Reads the whole file through the Jet OLEDB text driver; any exception is logged and null
		/// is returned.
		/// </summary>
		public static DataTable ParseCSV(string csvFilePath)
		{
			try
			{
				string fileDirectory, directory, connectString, sql;

				// The driver takes a directory as its data source and a file name as its table, so
				// the file is copied to a fixed name in the temp directory, overwriting any
				// earlier copy.
				var strTempPath = Path.GetTempPath() + "Temp.csv";
				File.Copy(csvFilePath, strTempPath, true);
				fileDirectory = Path.GetFileName(strTempPath);
				directory = Path.GetDirectoryName(strTempPath);
				// HDR=No keeps the header line as row 0 and leaves columns with generated names;
				// FillContactList relies on row 0 being the headers.
				connectString =
					"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=\"" + directory +
					"\\\"; Extended Properties='TEXT;HDR=No;FMT=Delimited'";
				sql = "SELECT * FROM [" + fileDirectory + "]";

				var tableCsv = new DataTable();
				var oleadapter = new OleDbDataAdapter(sql, connectString);
				try
				{
					oleadapter.Fill(tableCsv);
				}
				catch (InvalidOperationException)
				{
					// The provider's failure is passed on and logged below, not read as an empty
					// table.
					oleadapter.Dispose();
					File.Delete(strTempPath);
					throw;
				}
				oleadapter.Dispose();
				File.Delete(strTempPath);

				return tableCsv;
			}
			catch (Exception e)
			{
				LogEx.WARN("[Import]", e.Message + e.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Returns null for an empty file; the first line is split at every comma, with quotes kept
		/// in the names.
		/// </summary>
		public static string[] GetCSVHeaderStringList(string csvFilePath)
		{
			var encoding = FileEncoding.GetType(csvFilePath);
			// With byte order mark detection on, a mark at the start of the file overrides the
			// encoding from FileEncoding.GetType.
			using (var reader = new StreamReader(csvFilePath, encoding, true))
			{
				var headerLine = reader.ReadLine();
				string[] headerOut = null;
				if (headerLine != null)
				{
					headerOut = headerLine.Split(',');
					return headerOut;
				}
				return headerOut;
			}
		}

		/// <summary>
		/// Splits one CSV line on the commas outside double quotes; a doubled quote inside quotes
		/// is one quote character.
		/// </summary>
		private static string[] SplitCSVLine(string line)
		{
			var fields = new List<string>();
			var field = new System.Text.StringBuilder();
			var quoted = false;
			for (var i = 0; i < line.Length; i++)
			{
				if (line[i] == '"')
				{
					if (quoted && i + 1 < line.Length && line[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else
					{
						quoted = !quoted;
					}
				}
				else if (line[i] == ',' && !quoted)
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else
				{
					field.Append(line[i]);
				}
			}
			fields.Add(field.ToString());
			return fields.ToArray();
		}

		/// <summary>
		/// Builds a table whose columns are named after the header line and whose row 0 repeats
		/// those names, then one row per later line. csvHeaderString is set only when the file has
		/// a header line, and an empty file returns a table with no columns or rows.
		/// </summary>
		public static DataTable ParseCSVByLine(string csvPath, Type csvType, ref List<string> csvHeaderString)
		{
			try
			{
				var encoding = FileEncoding.GetType(csvPath);
				using (var reader = new StreamReader(csvPath, encoding, true))
				{
					var headerLine = reader.ReadLine();
					var dt = new DataTable();
					if (headerLine != null)
					{
						csvHeaderString = new List<string>();

						// The header is split at every comma with no quote handling. Duplicate
						// names make Columns.Add throw, which is logged and ends in null.
						var tmpStr = headerLine.Split(',');
						foreach (var str in tmpStr)
						{
							dt.Columns.Add(str);
							csvHeaderString.Add(str);
						}
						var newRow = dt.NewRow();
						dt.Rows.Add(newRow);

						for (var i = 0; i < tmpStr.Length; i++)
						{
							newRow[i] = tmpStr[i];
						}
					}
					// Fields are split on commas outside quotes, so a quoted value keeps its commas,
					// and its surrounding quotes go. Extra fields beyond the header width are
					// ignored.
					while ((headerLine = reader.ReadLine()) != null)
					{
						var newRow = dt.NewRow();
						dt.Rows.Add(newRow);

						var tmpStr = SplitCSVLine(headerLine);
						// Short lines leave the remaining columns DBNull, and empty fields are
						// left DBNull too, so IsAllNull treats them as absent.
						for (var i = 0; i < tmpStr.Length && i < dt.Columns.Count; i++)
						{
							if (!String.IsNullOrEmpty(tmpStr[i]))
							{
								newRow[i] = tmpStr[i];
							}
						}
					}

					return dt;
				}
			}
			catch (Exception e)
			{
				LogEx.WARN("[Import]", e.Message + e.StackTrace);
				return null;
			}
		}

		#endregion

		#region Export CSV

		/// <summary>
		/// Writes nothing for a null or empty list or an unsupported layout; the writer is neither
		/// flushed nor closed here.
		/// </summary>
		public static void ExportCSV(StreamWriter writer, Type type, string csvFilePath, List<Contact> contactsList,
			List<Group> groupsList)
		{
			if (contactsList != null && contactsList.Count > 0)
			{
				var dtHeader = CreateContactHeadTable(type);
				if (dtHeader != null)
				{
					FillDataTableHead(ref dtHeader, type, contactsList, groupsList);
					WriteContactListToFile(writer, dtHeader, csvFilePath);
				}
			}
		}

		#endregion
	}
}
