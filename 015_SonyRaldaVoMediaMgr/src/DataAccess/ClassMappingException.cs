/*
 * A serializable data-access exception whose constructors pass a message, and optionally an
 * underlying cause, to the base.
 */
using System;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
  [System.Serializable]
  public class ClassMappingException : DataAccessException
  {
		public ClassMappingException(string msg) : base(msg) { }
		public ClassMappingException(string msg, Exception rootCause) : base(msg, rootCause) { }
  }
}
