/*
 * Packs JSON command strings into binary messages for the base adapter's transport, and routes
 * each reply to one callback supplied by the caller. ExecuteJsonCmd gives the message a new id,
 * records that id, stores the callback and passes the message to SendJSONObject. OnDataReceived
 * reads the reply header and unzips the body, then forwards the result if the id was recorded.
 * Subclasses convert between command names and numbers through GetCmdID and GetRetCmd.
 */
using System;
using System.IO;
using System.Text;
using CoreUtils.Common;

namespace DALMEVIA.PCSuit
{
	internal class JsonAdapter : AdapterParent
	{
		/// <summary>
		/// Type marker written into every outgoing message's second field. OnDataReceived reads the
		/// same field from replies and ignores it.
		/// </summary>
		private const int TYPE_JSON_OBJECT = 100;

		private readonly byte[] mTypeJSONObject;

		protected string cmdstr;

		protected int currentmessageID;

		/// <summary>
		/// There is only one callback field, so each ExecuteJsonCmd call replaces it. Replies to
		/// earlier, still-pending ids go to the latest caller's callback.
		/// </summary>
		private JSONDataCallback jsoncallback;

		/// <summary>
		/// Ids sent and not yet answered. Entries are removed only by subclass overrides of
		/// RemoveMsgID.
		/// </summary>
		protected System.Collections.Generic.List<int> jsonMessageID;

		protected PCSuitLibary.Cache.CacheMultiDeviceStatus sysInfo;

		protected string transstr;

		private static void WriteBytes(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}

		internal JsonAdapter()
		{
			mTypeJSONObject = TypeConvert.Int2Bytes(TYPE_JSON_OBJECT);
			// If the cache or watcher registration throws, the error is only logged and the
			// adapter is still built, possibly with sysInfo null.
			try
			{
				sysInfo = PCSuitLibary.Cache.CacheMultiDeviceStatus.GetInstance();
				AdapterWatcher.GetInstance().AddAdapterItem(this);
			}
			catch (Exception ex)
			{
				LogEx.TRACE("[General]", "Exception catch from JsonAdapter" + ex.Message + ex.StackTrace);
			}
		}

		public override void OnDataReceived(byte[] data)
		{
			int offset = 0;
			int msgId = TypeConvert.Bytes2Int(data, offset);
			byte[] bytes = TypeConvert.Int2Bytes(msgId);
			// The field width comes from the length that Int2Bytes returns, so the offsets match
			// the layout SendJSONObject writes: id, type, cmd, errcode, then the body.
			int intSize = bytes.Length;
			offset += intSize;
			TypeConvert.Bytes2Int(data, offset);
			offset += intSize;
			int cmd = TypeConvert.Bytes2Int(data, offset);
			offset += intSize;
			int errcode = TypeConvert.Bytes2Int(data, offset);
			offset += intSize;
			// Reply bodies are unzipped here, while outgoing bodies are sent as plain UTF-8.
			string message = ZipandUnZip.DecompressData(data, offset, data.Length - offset);
			if (message != null)
			{
				message = message.Replace("'", "'");
			}
			if (jsonMessageID != null && jsonMessageID.Contains(msgId))
			{
				try
				{
					if (jsoncallback != null)
					{
						jsoncallback(GetRetCmd(cmd), errcode, message);
					}
					RemoveMsgID(cmd, msgId);
				}
				catch (Exception ex)
				{
					LogEx.ERROR("[General]", "JsonAdapter JsonConvert Error " + ex.Message);
					if (jsoncallback != null)
					{
						jsoncallback(GetRetCmd(cmd), 1, ex.Message);
					}
				}
			}
			else
			{
				LogEx.TRACE("[General]", "JsonAdapter Wrong id " + msgId);
				if (jsoncallback != null)
				{
					// An unknown id still reaches the callback, with error code 1.
					jsoncallback(GetRetCmd(cmd), 1, "message id doesn't exist");
				}
			}
		}

		public override void OnDataReceivedError(int messageId)
		{
			if (jsoncallback != null)
			{
				jsoncallback(null, 1, "on data received error");
			}
		}

		public override void OnDataSent(int messageId)
		{
		}

		public override void OnDataSendError(int messageId)
		{
			if (jsoncallback != null)
			{
				jsoncallback(null, 1, "on data sent error");
			}
		}

		public override void Refresh()
		{
		}

		internal bool ExecuteJsonCmd(string cmd, string obj, JSONDataCallback callback)
		{
			int previousId = this.currentmessageID;
			this.currentmessageID = previousId + 1;
			// Wraps before int.MaxValue. For example, if the previous id is 2147483646, the new id
			// becomes 1 instead of 2147483647, so that id is never used.
			if (previousId == 2147483646)
			{
				this.currentmessageID = 1;
			}
			if (this.jsonMessageID == null)
			{
				this.jsonMessageID = new System.Collections.Generic.List<int>();
			}
			this.jsonMessageID.Add(this.currentmessageID);
			this.transstr = obj;
			this.cmdstr = cmd;
			this.jsoncallback = callback;
			return this.SendJSONObject(this.currentmessageID, this.GetCmdID(this.cmdstr), 0, this.transstr);
		}

		internal void JSONCallback(int msgid, int cmd, int errcode, string obj)
		{
			if (this.jsonMessageID != null && this.jsonMessageID.Contains(msgid))
			{
				try
				{
					if (this.jsoncallback != null)
					{
						this.jsoncallback(this.GetRetCmd(cmd), errcode, obj);
					}
					this.RemoveMsgID(cmd, msgid);
				}
				catch (Exception ex)
				{
					LogEx.ERROR("[General]", "JsonAdapter JsonConvert Error " + ex.Message);
				}
			}
			else
			{
				LogEx.TRACE("[General]", "JsonAdapter Wrong id " + msgid);
			}
		}

		protected virtual void RemoveMsgID(int cmd, int msgid)
		{
		}

		protected virtual int GetCmdID(string strcmd)
		{
			return 0;
		}

		protected virtual string GetRetCmd(int cmd)
		{
			return null;
		}

		protected virtual bool DisableExcuteCommand()
		{
			return false;
		}

		public bool SendJSONObject(int id, int cmd, int errcode, string jsonobj)
		{
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					WriteBytes(memoryStream, TypeConvert.Int2Bytes(id));
					WriteBytes(memoryStream, this.mTypeJSONObject);
					WriteBytes(memoryStream, TypeConvert.Int2Bytes(cmd));
					WriteBytes(memoryStream, TypeConvert.Int2Bytes(errcode));
					// A null or empty body is sent as "{}".
					string payload = string.IsNullOrEmpty(jsonobj) ? "{}" : jsonobj;
					WriteBytes(memoryStream, Encoding.UTF8.GetBytes(payload));
					return this.SendData(memoryStream.ToArray());
				}
			}
			catch (Exception)
			{
			}
			// Any exception while building or sending is swallowed, and the caller only sees
			// false.
			return false;
		}

		public delegate void JSONDataCallback(string cmd, int errcode, string obj);
	}
}
