using System.Collections.Generic;

namespace ObleZo.Utilities.Abstract
{
	/// <summary>
	/// Mac launch agent and daemon operations. Agent calls take an optional uid, while daemon calls
	/// take none.
	/// </summary>
	public interface IPListHelper
    {
        /// <summary>
        /// Gets Launch Agents folder path
        /// </summary>
        string LaunchAgentsDir { get; }

        string LaunchDaemonsDir { get; }

        /// <summary>
        /// Mac.LaunchMS loads the monitor service plist from this folder, not from LaunchAgentsDir.
        /// </summary>
        string SystemLaunchAgentsDir { get; }

        /// <summary>
        /// reads Content of pList file using key and filePath.
        /// </summary>
        /// <param name="key">Key to be read</param>
        /// <param name="filePath">Absolute path of pList file</param>
        string Read(string key, string filePath);

        /// <summary>
        /// Updates the pList File with the provided pList Dictionary.
        /// </summary>
        /// <param name="plistDict">Property list to be set</param>
        /// <param name="filePath">Absolute path of pList file</param>
        void Save(Dictionary<string, string> plistDict, string filePath);


        /// <summary>
        /// These commands are used to load and unload LaunchAgents. This is useful for scripting deployment and loads existing launch agents.
        /// When loading and unloading agents, you are required to specify the user ID under which the launch agent should be loaded under.
        /// </summary>
        /// <param name="plistPath">plistPath Path of the plist file</param>
        /// <param name="uid">uid The uid of the user (optional)</param>
        void LoadLaunchAgent(string plistPath, int? uid = null);

        /// <summary>
        /// No uid parameter: daemons are loaded without a per-user scope.
        /// </summary>
        void LoadLaunchDaemon(string plistPath);

        /// <summary>
        /// These commands are used to load and unload LaunchAgents. This is useful for scripting deployment and loads existing launch agents.
        /// When loading and unloading agents, you are required to specify the user ID under which the launch agent should be loaded under.
        /// </summary>
        /// <param name="plistPath">plistPath Path of the plist file</param>
        /// <param name="uid">uid The uid of the user (optional)</param>
        void UnloadLaunchAgent(string plistPath, int? uid = null);

        void UnloadLaunchDaemon(string plistPath);

        /// <summary>
        /// Gets the launch agent information for the provided label.
        /// </summary>
        /// <param name="label">label Key to the Launch Agent dictionary</param>
        /// <param name="uid">uid Specific user (optional)</param>
        string GetLaunchAgentInfo(string label, int? uid = null);

        /// <summary>
        /// Daemon counterpart of GetLaunchAgentInfo, again without a uid.
        /// </summary>
        string GetLaunchDaemonInfo(string label);
    }
}
