/*
 * Creates the channel class named by a package name and tracks whether its SDK is ready. Init
 * finds GameChannel.<name>Channel by reflection, creates it and calls its Init, and
 * InitSDKComplete marks the SDK ready. BaseChannel is the contract every channel fills, from login
 * to package and signing details.
 */
using System;
using UnityEngine;

namespace GameChannel
{
    public abstract class BaseChannel
    {
        public abstract void Init();
        public abstract void Login();
        public abstract void Logout();
        public abstract string GetFileName();
        public abstract string GetPackageName();
        public abstract string GetBundleID();
        public abstract string keystorePath();
        public abstract string keystorePass();
        public abstract string keyaliasName();
        public abstract string keyaliasPass();
    }

    /// <summary>
    /// Creates the channel that the package name names ("Test" gives TestChannel) and keeps the
    /// shipped app version for the update check.
    /// </summary>
    public class ChannelManager : Singleton<ChannelManager>
    {
        public string appVersion;
        public BaseChannel channel;
        public bool isSDKInit;

        public void Init(string packageName)
        {
            Type type = Type.GetType("GameChannel." + packageName + "Channel");
            if (type == null)
            {
                Logger.LogError("ChannelManager: no channel for package " + packageName);
                return;
            }
            // Cleared before the channel's Init runs, so a channel that reports its SDK ready
            // during Init still ends up ready.
            isSDKInit = false;
            // Throws if the class has no public parameterless constructor or does not derive from
            // BaseChannel.
            channel = (BaseChannel)Activator.CreateInstance(type);
            Debug.Log("ChannelManager: channel " + channel.GetFileName());
            channel.Init();
        }

        public void InitSDKComplete(string msg)
        {
            isSDKInit = true;
            Debug.Log("ChannelManager: " + channel.GetFileName() + " SDK ready " + msg);
        }
    }
}
