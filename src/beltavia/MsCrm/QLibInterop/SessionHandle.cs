namespace beltavia.MsCrm.QLibInterop
{
	using System;
	using beltavia.MsCrm.Core;

	/// <summary>
	/// Represents handle to a q.Server LogIn session.
	/// This type can not be instantiated or inherited.
	/// </summary>
	public sealed class SessionHandle : IDisposable
	{
		/// <summary>
		/// The parent lock is shared with the owning manager and guards the validate and unlock
		/// callbacks across all handles.
		/// </summary>
		private readonly Object _coParentSyncObj;
		private readonly Int32 _ciSessionIdx;
		private readonly Object _coSyncObj;
		private readonly CloseSessionHandle _cpfUnlockSession;
		private readonly ValidateSessionHandle2 _cpfValidateSession;
 
		private Boolean _bLocked;
		private Int32 _ihSession;
 
		/// <summary>
		/// Initializes a new instance of the <see cref="SessionHandle"/> class.
		/// </summary>
		/// <param name="sessionId">Session handle.</param>
		/// <param name="sessionIdx">Session index.</param>
		/// <param name="parentSync">Syncronization object reference.</param>
		/// <param name="validateSession">Reference to a functions pointer for validating session id.</param>
		/// <param name="unlockSession">Reference to a functions pointer for unlocking session.</param>
		internal SessionHandle(Int32 sessionId, Int32 sessionIdx, Object parentSync,
		                       ValidateSessionHandle2 validateSession, CloseSessionHandle unlockSession)
		{
			_coParentSyncObj = parentSync;
			_ihSession = sessionId;
			_ciSessionIdx = sessionIdx;
			_cpfUnlockSession = unlockSession;
			_cpfValidateSession = validateSession;
			// A handle starts locked; it stays usable until Unlock runs, and Unlock runs once at
			// most.
			_bLocked = true;
			_coSyncObj = new Object();
		}
 
		/// <summary>
		/// Handle class destructor.
		/// </summary>
		~SessionHandle()
		{
			// The finalizer releases the session slot if the caller never disposed or unlocked the
			// handle.
			Unlock();
		}

		/// <summary>
		/// Gets a value indicating whether session handle is locked by client thread.
		/// This property is READ-ONLY.
		/// </summary>
		public Boolean IsLocked
		{
			get
			{
				lock (_coSyncObj)
					return _bLocked;
			}
		}

		/// <summary>
		/// Gets session identifier.
		/// This property is READ-ONLY.
		/// </summary>
		public Int32 Id
		{
			get
			{
				lock (_coSyncObj) 
				{
					if (_bLocked) 
					{
						// The validate callback may return a different id after a reconnect, so
						// the stored id is replaced on every read.
						lock (_coParentSyncObj)	 //-- get real session handle in case of reconnect
						{
							// The flag is cleared while the callback runs and set again after, also
							// when the callback throws, so Unlock still releases the slot.
							_bLocked = false;
							try { _ihSession = _cpfValidateSession(_ihSession, _ciSessionIdx); }
							finally { _bLocked = true; }
						}

						return _ihSession;
					}
					else
						throw new QCrmInvalidOpException("Unable to access session handle", "Handle was disposed");
				}
			}
		}


		#region IDisposable Members

		void IDisposable.Dispose()
		{
		    Unlock();
		}

		#endregion

		/// <summary>
		/// Implicitly converts session handle into its Int32 value.
		/// </summary>
		/// <param name="session">Reference to a session handle.</param>
		/// <returns>Session identifer value.</returns>
		public static implicit operator Int32(SessionHandle session)
		{
			return session.Id;
		}

		/// <summary>
		/// Removes session handle lock explicitly.
		/// Setting lock state to false.
		/// </summary>
		public void Unlock()
		{
			lock(_coSyncObj)
			{
				if (_bLocked)
				{
					// The flag is cleared before the callback, so a second Unlock, Dispose or
					// finalizer call never releases the slot twice.
					_bLocked = false;
					lock (_coParentSyncObj)
						_cpfUnlockSession(_ciSessionIdx);
				}
			}
		}
	}
}
