// Stands in for the console's sign-in types of Microsoft.Xna.Framework.GamerServices
// (SignedInGamer, its privileges, friends and profile). There is no sign-in service here,
// so SignedInGamer.SignedInGamers is always empty and no SignedInGamer is ever made.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// SignedInGamers is always empty here, so no gamer ever reaches the members below.
    /// </summary>
    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        SignedInGamer()
        {
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public FriendCollection GetFriends()
        {
            // Always empty here, where XNA lists the gamer's friends.
            return new FriendCollection();
        }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection() : base(new List<SignedInGamer>())
        {
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent { get; private set; }

        public GamerPrivilegeSetting AllowCommunication { get; private set; }
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
    }

    public sealed class FriendCollection : ReadOnlyCollection<Gamer>
    {
        internal FriendCollection() : base(new List<Gamer>())
        {
        }
    }

    public sealed class GamerProfile
    {
        internal GamerProfile()
        {
        }

        public Stream GetGamerPicture()
        {
            // Always throws here, where XNA gives a stream holding the gamer picture.
            throw new InvalidOperationException("No gamer picture is available.");
        }
    }
}
