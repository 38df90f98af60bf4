using System;
using System.Reflection;

using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary> 
	/// ItemMgrFactory creates an instance of the  ItemMgr
	/// and wraps it with a ProxyInvocationHandler that will
	/// cause specified method calls to be executed with Tx Deadlock
	/// retry logic (currently 5 times) handling.
	/// </summary>
	public class ItemMgrFactory
	{
	    private static log4net.ILog log;
	    
		public static IItemMgr Create(IDataAccessMgr dam, ITxMgr txMgr) 
	    {
	        // The logger is assigned on every call, and the handler uses it, so a proxy created
	        // here always finds it set.
	        log = log4net.LogManager.GetLogger(typeof(ItemMgrFactory));
	        
			// new ItemMgr instance is wrapped with a ProxyInvocationHandler
			ItemMgr itemMgr = new ItemMgr(dam, txMgr);
			// Every interface call on the returned object goes through the retry handler below.
			IItemMgr proxiedInstance = (IItemMgr)ObjectProxyFactory.Create(itemMgr, new ProxyInvocationHandler(TxDeadlockVictimRetryProxyInvocationHandler));
			IObjectProxy proxy = (IObjectProxy)proxiedInstance;
			Object unproxy = proxy.Target; // unproxy
			return (proxiedInstance);
		}

		private static object TxDeadlockVictimRetryProxyInvocationHandler(object target, MethodBase method, object[] parameters)
		{
			// The first call counts as an attempt, so a call is tried at most 5 times in all
			// before the deadlock is rethrown.
			const int MAX_RETRY_ON_FAILURE = 5;
			int retryCounter=0;
			while  (true)
			{
				try 
				{
					// The call is retried with the same parameters array, so any changes the
					// failed attempt made to it carry into the next attempt.
					object result = method.Invoke(target, parameters);
					return (result);
				}
				catch (TargetInvocationException ex)
				{
					// Only deadlock victims are retried; any other failure is rethrown at once
					// without another attempt.
					if (ex.InnerException is TxDeadlockVictimException)
					{
						++retryCounter;
						if (retryCounter >= MAX_RETRY_ON_FAILURE)
						{
							// When rethrowing a wrapped exception, we must
							// first capture the stack trace for the inner and set the
							// outer stack trace before rethrow - this
							// is done by telling the constructor the 
							// outer trace is a wrap of an inner trace.
							//    http://www.codeproject.com/dotnet/WrappingExceptions.asp
							throw (new TxDeadlockVictimException("Rethrow to not lose stack trace of original.", ex.InnerException));
						}
					} 
					else 
					{
					    // rethrow the original..
					    Exception newTrace = null;
					    try
					    {
					        // Creates the same exception type, wrapping the original so its stack
					        // trace is kept; this needs a constructor that takes a string and an
					        // inner exception.
					        newTrace = (Exception)(Activator.CreateInstance(ex.InnerException.GetType(),"Rethrow of same type to avoid stack trace loss",ex.InnerException));
					        
					    }
					    catch (Exception) // don't block on errors when passing along exceptions...
					    {
					        log.Warn("TxDeadlockVictimRetryProxy caught an exception that it cannot preserve the stack trace on - here is original trace before the rethrow.",ex.InnerException);
					        // Throwing the inner exception directly resets its stack trace, which
					        // is why the original trace is logged first.
					        throw (ex.InnerException);
					    }
					    throw (newTrace);					    
					}
				}
			}		
		}
	}
}
