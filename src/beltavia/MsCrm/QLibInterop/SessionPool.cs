/*
 * Pools integer session ids made by caller-supplied create, close and validate delegates.
 * Initialize must run first to store the delegates. LockSession then takes the first unlocked
 * slot, growing the pool through Extend when none is free, and returns a SessionHandle carrying
 * the slot index, the sync object and the ValidateSession and UnlockSession callbacks. Unlocking
 * may close surplus sessions once the slot count reaches the recycle threshold. All state sits in
 * two index-aligned lists guarded by one lock object.
 */
using System;


using System.Collections.Generic;
using System.Reflection;
using beltavia.MsCrm.Core;

namespace beltavia.MsCrm.QLibInterop
{
	internal sealed class SessionPool
	{
		private readonly int _cuiExtendDelta;
		private readonly int _ciInitialSize;
		private readonly int _cuiRecycleThreshold;
		/// <summary>
		/// Index-aligned with _aeSessionStatuses. A slot holds -1 while its status is NotAlloc, and
		/// slots are only removed by Deinitialize.
		/// </summary>
		private readonly List<int> _aiSessionHandles;
		private readonly List<SessionStatus> _aeSessionStatuses;
		private readonly object _oSyncObj;

		/// <summary>
		/// NotAlloc means the slot has no open session, Locked means it was handed out by
		/// LockSession, and Unlocked means it is open and free to reuse.
		/// </summary>
		private enum SessionStatus
		{
			NotAlloc,
			Locked,
			Unlocked
		}


		private CloseSessionHandle _pfCloseSession;

		private CreateSessionHandle _pfCreateSession;
		private bool _bInitialized;


		private ValidateSessionHandle _pfValidateSession;


		public SessionPool()
			: this(0, 1, 1)
		{
		}

		/// <summary>
		/// Delta and threshold both become twice initSize, so 3 gives delta 6 and threshold 6.
		/// </summary>
		public SessionPool(uint initSize)
			: this(initSize, initSize*2)
		{
		}

		public SessionPool(uint initSize, uint extendDelta)
			: this(initSize, extendDelta, initSize*2)
		{
		}


		/// <summary>
		/// An initial size of 0 forces delta and threshold to 1, so the pool grows one session at a
		/// time and recycles on every unlock. Otherwise a zero delta becomes 1.
		/// </summary>
		public SessionPool(uint initSize, uint extendDelta, uint recyleThreshold)
		{
			_bInitialized = false;
			_ciInitialSize = (int) initSize;
			if (_ciInitialSize == 0)
			{
				_cuiExtendDelta = 1;
				_cuiRecycleThreshold = 1;
			}
			else
			{
				_cuiExtendDelta = (int) (extendDelta == 0 ? 1 : extendDelta);
				_cuiRecycleThreshold = (int) recyleThreshold;
			}

			_aiSessionHandles = new List<int>(_ciInitialSize);
			_aeSessionStatuses = new List<SessionStatus>(_ciInitialSize);
			_oSyncObj = new object();

			// A zero threshold passes this check. Since a slot count is never below zero,
			// UnlockSession then recycles on every unlock.
			if ((recyleThreshold != 0) && (recyleThreshold <= initSize))
			{
				throw new QCrmValidationException("v_uiRecyleThreshold can not be less or equal v_uiInitialSize");
			}
		}


		~SessionPool()
		{
			Deinitialize();
		}


		public int CurrentSize
		{
			get
			{
				lock (_oSyncObj)
				{
					return _aiSessionHandles.Count;
				}
			}
		}


		public bool HasLockedSessions
		{
			get
			{
				lock (_oSyncObj)
				{
					for (int i = 0; i < _aiSessionHandles.Count; i++)
					{
						if (_aeSessionStatuses[i] == SessionStatus.Locked)
						{
							return true;
						}
					}
					return false;
				}
			}
		}


		public int InitialSize
		{
			get { return _ciInitialSize; }
		}


		public bool IsInitialized
		{
			get
			{
				lock (_oSyncObj)
				{
					return _bInitialized;
				}
			}
		}


		/// <summary>
		/// Opens sessions until at least the extend delta are free. It reuses NotAlloc slots first
		/// and appends -1 slots for the shortfall, except that an empty pool gets exactly the
		/// initial size, or 1. Returns the index of the first session created.
		/// </summary>
		private int Extend()
		{
			List<int> cFreeSessionInfo = new List<int>(_aiSessionHandles.Count);
			int i;
			for (i = 0; i < _aiSessionHandles.Count; i++)
			{
				if (_aeSessionStatuses[i] == SessionStatus.NotAlloc)
				{
					cFreeSessionInfo.Add(i);
				}
			}

			int[] aiFreeSessionInfo;
			if (cFreeSessionInfo.Count < _cuiExtendDelta)
			{
				// With initial 2 and delta 4, an empty pool gets slots 0–1 and returns 0. With
				// both locked and none free, slots 2–5 are added and 2 is returned.
				int iNewSlotCnt = _aiSessionHandles.Count == 0
				                  	? (_ciInitialSize == 0 ? 1 : _ciInitialSize)
				                  	: _cuiExtendDelta - cFreeSessionInfo.Count;
				int iNewSlotIdx = _aiSessionHandles.Count;
				for (int iNewSlotLim = iNewSlotIdx + iNewSlotCnt; iNewSlotIdx < iNewSlotLim; iNewSlotIdx++)
				{
					_aiSessionHandles.Add(-1);
					_aeSessionStatuses.Add(SessionStatus.NotAlloc);
					cFreeSessionInfo.Add(iNewSlotIdx);
				}

				aiFreeSessionInfo = new int[cFreeSessionInfo.Count];
				cFreeSessionInfo.CopyTo(aiFreeSessionInfo);
			}
			else
			{
				aiFreeSessionInfo = new int[_cuiExtendDelta];
				cFreeSessionInfo.CopyTo(0, aiFreeSessionInfo, 0, _cuiExtendDelta);
			}

			for (int iSessionIdx = 0; iSessionIdx < aiFreeSessionInfo.Length; iSessionIdx++)
			{
				int iArrayIdx = aiFreeSessionInfo[iSessionIdx];
				int iSessionId = _pfCreateSession();
				_aiSessionHandles[iArrayIdx] = iSessionId;
				_aeSessionStatuses[iArrayIdx] = SessionStatus.Unlocked;
			}

			return aiFreeSessionInfo[0];
		}


		/// <summary>
		/// Callback handed to SessionHandle. It takes no lock itself; the sync object goes to
		/// SessionHandle together with it. It does nothing after Deinitialize.
		/// </summary>
		private void UnlockSession(int sessionIdx)
		{
			if (!_bInitialized)
			{
				return;
			}

			_aeSessionStatuses[sessionIdx] = SessionStatus.Unlocked;

			// The count includes NotAlloc slots. So once the list reaches the threshold, every
			// later unlock runs the recycle pass.
			if (_aiSessionHandles.Count < _cuiRecycleThreshold)
			{
				return;
			}

			List<int> cUnusedSessionInfo = new List<int>(_aiSessionHandles.Count);
			// Closes unlocked sessions down to the initial size. With initial 2, 6 open slots and 3
			// unlocked, only 3 are closed. Closed slots become NotAlloc but stay in the list, so
			// the list never shrinks, and they are not counted as open.
			int iDeleteCount = _aeSessionStatuses.FindAll(s => s != SessionStatus.NotAlloc).Count - _ciInitialSize;
			for (int i = 0; i < _aiSessionHandles.Count; i++)
			{
				if (_aeSessionStatuses[i] == SessionStatus.Unlocked)
				{
					cUnusedSessionInfo.Add(i);
				}
			}

			if (iDeleteCount > cUnusedSessionInfo.Count)
			{
				iDeleteCount = cUnusedSessionInfo.Count;
			}

			// Slots close in index order, which can include the one just unlocked.
			for (int i = 0; i < iDeleteCount; i++)
			{
				int iHandlesIdx = cUnusedSessionInfo[i];
				_pfCloseSession(_aiSessionHandles[iHandlesIdx]);
				_aiSessionHandles[iHandlesIdx] = -1;
				_aeSessionStatuses[iHandlesIdx] = SessionStatus.NotAlloc;
			}
		}


		/// <summary>
		/// Callback handed to SessionHandle. With no validate delegate, the id is returned
		/// unchecked. An invalid session is replaced in the same slot, which stays Locked, and the
		/// new id is returned.
		/// </summary>
		private int ValidateSession(int sessionId, int sessionIdx)
		{
			if (!_bInitialized)
			{
				throw new QCrmNotInitializedException(GetType());
			}

			if (_pfValidateSession == null)
			{
				return sessionId;
			}


			bool bSessionIsValid = _pfValidateSession(sessionId);
			if (bSessionIsValid)
			{
				return sessionId;
			}
				// session has expired
			_pfCloseSession(sessionId);
			_aiSessionHandles[sessionIdx] = _pfCreateSession();
			return _aiSessionHandles[sessionIdx];
		}


		public void Deinitialize()
		{
			lock (_oSyncObj)
			{
				if (!_bInitialized)
				{
					return;
				}

				// Only Unlocked sessions are closed here. Locked slots are dropped by the Clear
				// below without a close call.
				for (int i = 0; i < _aiSessionHandles.Count; i++)
				{
					if ((_aeSessionStatuses[i] != SessionStatus.NotAlloc) && (_aeSessionStatuses[i] != SessionStatus.Locked))
					{
						_pfCloseSession(_aiSessionHandles[i]);
						_aiSessionHandles[i] = -1;
						_aeSessionStatuses[i] = SessionStatus.NotAlloc;
					}
				}

				_aiSessionHandles.Clear();
				_aeSessionStatuses.Clear();

				_pfCloseSession = null;
				_pfCreateSession = null;

				// Resetting the flag lets Initialize be called again with new delegates.
				_bInitialized = false;
			}
		}


		public SessionHandle LockSession()
		{
			lock (_oSyncObj)
			{
				if (!_bInitialized)
				{
					throw new QCrmNotInitializedException(GetType());
				}

				int iFreeSessionIdx = -1;

				for (int i = 0; i < _aiSessionHandles.Count; i++)
				{
					if (_aeSessionStatuses[i] == SessionStatus.Unlocked)
					{
						iFreeSessionIdx = i;
						break;
					}
				}

				if (iFreeSessionIdx == -1)
				{
					iFreeSessionIdx = Extend();
				}

				_aeSessionStatuses[iFreeSessionIdx] = SessionStatus.Locked;

				return new SessionHandle(_aiSessionHandles[iFreeSessionIdx], iFreeSessionIdx, _oSyncObj,
				                         ValidateSession, UnlockSession);
			}
		}


		/// <summary>
		/// The validate delegate may be null, which makes ValidateSession skip the check. Create
		/// and close are required.
		/// </summary>
		public void Initialize(CloseSessionHandle closeSessionHandle, CreateSessionHandle createSessionHandle, ValidateSessionHandle validateSessionHandle)
		{
			lock (_oSyncObj)
			{
				if (_bInitialized)
				{
					throw new QCrmAlreadyInitializedException(GetType());
				}

				if (createSessionHandle == null)
				{
					throw new QCrmArgumentException(
						QCrmErrorMessages.ArgumentIsNull,
						MethodBase.GetCurrentMethod(),
						"createSessionHandler");
				}

				if (closeSessionHandle == null)
				{
					throw new QCrmArgumentException(
						QCrmErrorMessages.ArgumentIsNull,
						MethodBase.GetCurrentMethod(),
						"closeSessionHandler");
				}

				_pfCloseSession = closeSessionHandle;
				_pfCreateSession = createSessionHandle;
				_pfValidateSession = validateSessionHandle;

				_bInitialized = true;
			}
		}
	}
}
