// Stand-in for the Visual Studio 2008 IDE, not part of QuickCode2008: see Ide.cs.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace VisualStudio
{
	/// <summary>
	/// A DTE interface over a plain object: each call goes to the object's member of the same name and
	/// parameter types; a call the object has no member for throws NotImplementedException.
	/// </summary>
	public class Proxy : DispatchProxy
	{
		private object target;

		/// <summary>
		/// Creates the interface T over target
		/// </summary>
		public static T Create<T>(object target)
		{
			T proxy = DispatchProxy.Create<T, Proxy>();
			((Proxy)(object)proxy).target = target;
			return proxy;
		}

		/// <summary>
		/// The plain object behind a proxy
		/// </summary>
		public static object TargetOf(object proxy)
		{
			return ((Proxy)proxy).target;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			ParameterInfo[] parameters = method.GetParameters();
			Type[] types = new Type[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				types[i] = parameters[i].ParameterType;
			MethodInfo member = target.GetType().GetMethod(method.Name, types);
			if (member == null)
				throw new NotImplementedException("The stand-in IDE has no " + method.DeclaringType.Name + "." + method.Name);
			try
			{
				return member.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
