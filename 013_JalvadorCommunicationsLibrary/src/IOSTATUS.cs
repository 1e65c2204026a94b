/*
 * Wraps the IOSTATUS and IOSTATUSMASK commands for an IO point given by slot, address and index.
 * Each method sends a formatted command through the inherited queue call and reports failure as
 * false instead of throwing.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
	/// <summary>
	/// Variety of methods for managing status codes.
	/// </summary>
	public class IOSTATUS : Command
	{
		/// <summary>
		/// Exceptionless wrapper for IO status command
		/// </summary>
		public static bool ExecuteGetIoStatus (CommandQueue commandQueue, 
		                                       int slot, 
		                                       int address, 
		                                       int index, 
		                                       out int status,
		                                       ICommunicationsContext context)
		{
			// The status is reset first, so it is 0 on every failure path.
			status = 0;

			string response;
			if (!IOSTATUS.Execute (commandQueue, 
			                       string.Format ("IOSTATUS({0},{1},-1,{2})", slot, address, index), 
			                       out response, 
			                       context))
				return false;

			// An empty reply counts as failure even when the command itself succeeded.
			if (string.IsNullOrEmpty (response))
				return false;

			// A reply that is not a plain integer makes TryParse return false and set status to 0.
			return Int32.TryParse (response, out status);
		} // ExecuteGetIoStatus()

		/// <summary>
		/// Exceptionless wrapper for IO status mask command
		/// </summary>
		public static bool ExecuteSetIoStatusMask (CommandQueue commandQueue, 
		                                           int slot, 
		                                           int address, 
		                                           int index, 
		                                           int statusmask,
		                                           ICommunicationsContext context)
		{
			// In this command the mask comes before the index. The getter below sends -1 in that
			// same position.
			return IOSTATUS.Execute (commandQueue, 
			                         string.Format ("IOSTATUSMASK({0},{1},1,{2},{3})", slot, address, statusmask, index), 
			                         context);
		} // ExecuteSetIoStatusMask()

		/// <summary>
		/// Exceptionless wrapper for IO status mask command
		/// </summary>
		public static bool ExecuteGetIoStatusMask (CommandQueue commandQueue, 
		                                           int slot, 
		                                           int address, 
		                                           int index, 
		                                           out int statusmask,
		                                           ICommunicationsContext context)
		{
			statusmask = 0;

			string response;
			// Reading uses the same command as setting, with -1 in place of the mask value.
			if (!IOSTATUS.Execute (commandQueue, 
			                       string.Format ("IOSTATUSMASK({0},{1},1,-1,{2})", slot, address, index), 
			                       out response, 
			                       context))
				return false;

			if (string.IsNullOrEmpty (response))
				return false;

			return Int32.TryParse (response, out statusmask);
		} // ExecuteGetIoStatusMask
	}
}
