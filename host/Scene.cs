// The objects a Unity scene would hold, built in code, and the controls wired to their handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace LudoHost
{
	public partial class Scene
	{
		/// <summary>
		/// Maps each scene name that Load accepts to the method that builds that scene's objects on
		/// a new Scene.
		/// </summary>
		private static readonly Dictionary<string, Action<Scene>> s_builders = new Dictionary<string, Action<Scene>>
		{
			{ "main", s => s.BuildMain() },
			{ "staging-login", s => s.BuildStagingLogin() },
			{ "staging-photon", s => s.BuildStagingPhoton() },
		};

		public static Scene Load(string name)
		{
			// An unknown name returns null before Engine.Reset runs, so the engine is left as it
			// was.
			if (!s_builders.TryGetValue(name, out Action<Scene> build)) return null;
			Engine.Reset();
			Scene scene = new Scene();
			// The builder runs between BeginLoad and EndLoad, and one Step follows before the
			// caller gets the scene.
			Engine.BeginLoad();
			build(scene);
			Engine.EndLoad();
			Engine.Step();
			return scene;
		}

		/// <summary>Game log lines go to the device's log file; errors also to standard error.</summary>
		public static void LogSink(LogType type, string text)
		{
			// Each line is appended to log.txt in the device folder as "[Type] text" followed by a
			// newline.
			File.AppendAllText(Path.Combine(Settings.DeviceFolder, "log.txt"), "[" + type + "] " + text + Environment.NewLine);
			// Exception and Assert lines also go to standard error; Error, Warning and Log lines
			// go only to the file.
			if (type == LogType.Exception || type == LogType.Assert) Console.Error.WriteLine("[" + type + "] " + text);
		}

		// ---- building blocks ----
		public static GameObject Node(string name, Transform parent = null, bool active = true)
		{
			GameObject g = new GameObject(name);
			// With worldPositionStays false the local transform is kept; a null parent leaves the
			// object at the root.
			g.transform.SetParent(parent, false);
			g.SetActive(active);
			return g;
		}

		/// <summary>
		/// Creates a named node with the given parent and active state, then attaches a component
		/// of type T and returns that component.
		/// </summary>
		public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
		{
			return Node(name, parent, active).AddComponent<T>();
		}

		public static Text Label(string name, Transform parent, string text = "")
		{
			Text t = Add<Text>(name, parent);
			t.text = text;
			return t;
		}

		/// <summary>A button with a caption, bound as the inspector binds it: to a public handler of target.</summary>
		public static Button Button(string name, Transform parent, MonoBehaviour target, string handler, string caption = null, object arg = null)
		{
			Button b = Add<Button>(name, parent);
			// The caption is a child Text named "Text"; with no caption given, it shows the
			// button's own name.
			Label("Text", b.transform, caption ?? name);
			// The listener names the target's handler by a string, with an optional argument; with
			// no target the button gets no listener.
			if (target != null) b.onClick.AddPersistentListener(target, handler, arg);
			return b;
		}

		public static Image Picture(string name, Transform parent)
		{
			return Add<Image>(name, parent);
		}

		// ---- scene staging-login ----
		private void BuildStagingLogin()
		{
			Add<GaltaRio.ToolBox.Accounts.FacebookManager>("FacebookManager");
			Add<GaltaRio.ToolBox.Accounts.AccountManager>("AccountManager");
			StagingLogin login = Add<StagingLogin>("StagingLogin");
			Transform t = login.transform;
			login.ButtonNativeLogin = Button("ButtonNativeLogin", t, login, "onLoginNative");
			login.ButtonNativeFacebook = Button("ButtonNativeFacebook", t, login, "onLoginFacebook", "Facebook");
			login.Avatar = Picture("Avatar", t);
			login.Nickname = Label("Nickname", t);
			login.PlayfabUID = Label("PlayfabUID", t);
			login.Status = Label("Status", t);
		}

		// ---- scene staging-photon ----
		private void BuildStagingPhoton()
		{
			Add<GaltaRio.ToolBox.Accounts.FacebookManager>("FacebookManager");
			Add<GaltaRio.ToolBox.Accounts.AccountManager>("AccountManager");
			StagingPhoton staging = Add<StagingPhoton>("StagingPhoton");
			Transform t = staging.transform;
			staging.ButtonLogin = Button("ButtonLogin", t, staging, "onLogin");
			staging.ButtonPhoton = Button("ButtonPhoton", t, staging, "onConnect", "Connect");
			// This button is not kept in a field; only its click listener matters.
			Button("ButtonAddBot", t, staging, "onAddBot", "Add bot");
			staging.Status = Label("Status", t);
			staging.MainPlayer = Label("MainPlayer", t);
			staging.MainPlayerTokenList = new List<Text>();
			// Four labels, Token0 to Token3, are added to the list in that order, so list index i
			// is label Token{i}.
			for (int i = 0; i < 4; i++) staging.MainPlayerTokenList.Add(Label("Token" + i, t));
		}
	}
}
