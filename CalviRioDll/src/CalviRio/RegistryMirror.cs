/*
 * Pairs registry locations: a RegistryObject names a subkey under an open RegistryKey, and a
 * RegistryMirror joins a source and a destination RegistryObject for other code in the assembly.
 */
using System;

using Microsoft.Win32;

namespace CalviRio
{
	#region RegistryObject
	public sealed class RegistryObject
	{
		#region Sdk
		internal RegistryKey Key;
		internal string SubKeyName;

		public RegistryObject(RegistryKey _key, string _subKeyName)
		{
			// An empty subkey name is refused along with nulls.
			if (_key == null || _subKeyName == null || _subKeyName.Length == 0)
				throw new ArgumentException ();

			Key = _key;
			SubKeyName = _subKeyName;
		}
		#endregion
	}
	#endregion

	#region RegistryMirror
	public sealed class RegistryMirror
	{
		#region Sdk
		internal RegistryObject Source;
		internal RegistryObject Destination;

		public RegistryMirror(RegistryObject _source, RegistryObject _destination)
		{
			if (_source == null || _destination == null)
				throw new ArgumentException ();

			Source = _source;
			Destination = _destination;
		}
		#endregion
	}
	#endregion
}
