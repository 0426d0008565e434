using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
	/// <summary>
	/// This class represents a command list which can be extended by the device driver.
	/// </summary>
	public class CommandList
	{
		/// <summary>
		/// This dictionary holds all supported commands and the associated information.
		/// </summary>
		private Dictionary<long, CommandInfo> commandDictionary = new Dictionary<long, CommandInfo>();

		/// <summary>
		/// This method adds a command and ist associated information to the dictionary.
		/// It is the concrete application's job to handle duplicate keys.
		/// </summary>
		/// <param name="commandInfo"></param>
		public void Add(CommandInfo commandInfo)
		{
			Assert.NotNull(commandInfo, "CommandInfo not specified");
			// Adding a duplicate CommandID throws ArgumentException from the dictionary.
			commandDictionary.Add(commandInfo.CommandID, commandInfo);
		}

		public void Remove(long commandID)
		{
			// Removing an unknown ID does nothing.
			commandDictionary.Remove(commandID);
		}

		public int GetTimeOut(long commandID)
		{
			return GetCommand(commandID).TimeOut;
		}

		public long GetAcknowledgeID(long commandID)
		{
			return GetCommand(commandID).AcknowledgeID;
		}

		public long GetNotAcknowledgeID(long commandID)
		{
			return GetCommand(commandID).NotAcknowledgeID;
		}

		public CommandInfo GetCommand(long commandID)
		{
			if (commandDictionary.TryGetValue(commandID, out CommandInfo commandInfo))
			{
				return commandInfo;
			}
			else
			{
				// Unknown IDs throw, so every getter above needs a registered command.
				throw new ErrorException(string.Format("GetCommand failed :: Command not available: {0}", commandID));
			}
		}
	}
}
