using System.Collections.Generic;
using UnityEngine;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.ToolBox.Common.Utilities
{
	/// <summary>
	/// <c>MessageQueue</c> class provides a message queue implementation where messages can be
	/// enqueued in large numbers and then it automatically gets executed in FIFO order
	/// every frame.
	/// 
	/// How does it work?
	/// Just instantiate one copy of this class and every time you want to send a message
	/// to another game object, enqueue it to this MessageQueue instance, thats all
	/// </summary>
	public class MessageQueue : SingletonBehaviour<MessageQueue> 
	{
		/// <summary>
		/// Message object mapping for the actual Unity message and holds additional fields
		/// like target on which the message is to be send
		/// </summary>
		private class Message
		{
			public object m_parameter;
			public string m_targetName = string.Empty;
			public string m_msg = string.Empty;
		}

		private List<Message> _queuedMsgList = new List<Message>();
		private List<Message> _executingMsgList = new List<Message>();

		private Object _lock = new Object();

		/// <summary>
		/// Pending messages are moved to a second list under the lock and then delivered outside
		/// it. A PushMessage made by a receiver during delivery therefore lands in the pending list
		/// and goes out next frame.
		/// </summary>
		void Update()
		{
			lock(_lock)
			{
				foreach(Message msg in _queuedMsgList)
				{
					_executingMsgList.Add(msg);
				}
				
				_queuedMsgList.Clear();
			}

			//-- Send queued messages in their queued order
			foreach(Message msg in _executingMsgList)
			{
				// Targets are looked up by name on every delivery. If no active object has that
				// name, the message is dropped silently.
				GameObject target = GameObject.Find(msg.m_targetName);
				if(target != null)
				{
					// A null parameter sends the message with no argument, so null is never
					// delivered as a value.
					if(msg.m_parameter != null)
					{
						target.SendMessage(msg.m_msg, msg.m_parameter);
					}
					else
					{
						target.SendMessage(msg.m_msg);
					}
				}
			}

			_executingMsgList.Clear();
		}

		/// <summary>
		/// PUblic interface to push a message into the queue
		/// aTarget: Name of the target message reciver object
		/// aMsg: Message name to be sent
		/// aParam: Parameter which is sent along with the message
		/// </summary>
		/// <param name="aTarget">A target.</param>
		/// <param name="aMsg">A message.</param>
		/// <param name="aParameter">A parameter.</param>
		public void PushMessage(string aTarget, string aMsg, object aParameter = null)
		{
			Message msg = new Message();
			msg.m_targetName = aTarget;
			msg.m_msg = aMsg;
			msg.m_parameter = aParameter;

			lock(_lock)
			{
				_queuedMsgList.Add(msg);
			}
		}
	}
}
