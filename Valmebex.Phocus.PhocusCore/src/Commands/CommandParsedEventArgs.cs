/*
 * Event argument type for a parsed command; it adds no data beyond EventArgs.
 */
using System;
using Valmebex.Phocus.PhocusCore.Exceptions;

namespace Valmebex.Phocus.PhocusCore.Commands
{
	public class CommandParsedEventArgs : EventArgs
	{
		public CommandParsedEventArgs()
		{
		}
	}
}
