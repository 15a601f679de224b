/*
 * Base for every asynchronous SDK request. Each instance gets a process-wide numeric ID, is
 * started through StartExecution, and is completed when its subclass calls MarkAsFinished, which
 * sets IsFinished and raises OnFinished. Because it is a Unity CustomYieldInstruction, a coroutine
 * can yield the ask and resume once IsFinished is true.
 */
using System;
using UnityEngine;

namespace Swim.Social
{
	public abstract class Ask : CustomYieldInstruction
	{
		public Ask()
		{
			AskID = GenerateAskID();
		}

		#region Generate AskID
		private static uint LastAskID = 0;

		private static uint GenerateAskID()
		{
			// Pre-increment from 0 makes the first ID 1, the next 2, and so on.
			return ++LastAskID;
		}
		#endregion

		#region Events, State, and Access
		public delegate void AskFinishedHandler(Ask AskFinished);

		public uint AskID { get; private set; }
		public bool IsFinished { get; private set; }

		public override bool keepWaiting
		{
			get
			{
				if (!StartedExecution)
				{
					Debug.LogError("Waiting for ask before Execution has been started! It will probably never finish...");
				}
				return !IsFinished;
			}
		}

		public event AskFinishedHandler OnFinished;

		public string Result_Label { get; protected set; }

		protected void MarkAsFinished()
		{
			// Set before the handlers run so they already see the ask as finished; handler
			// exceptions are logged, not rethrown.
			IsFinished = true;
			try
			{
				if (OnFinished != null)
				{
					OnFinished(this);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Serious error encountered while processing SWIM ask. Preventing exception from crashing the game.");
				Debug.LogException(e);
			}
		}

		private bool StartedExecution = false;
		#endregion

		#region Ask Functions
		public Ask StartExecution()
		{
			StartedExecution = true;

			// Returns this, so a coroutine can write yield return ask.StartExecution().
			OnExecutionStart();

			return this;
		}

		protected abstract void OnExecutionStart();
		#endregion
	}
}
