/*
 * Runs the drop-down developer console. On Start it scans every loaded assembly for static methods
 * tagged ConsoleCommand and maps their lower-cased names to them. The backquote key slides the
 * console in or out with a coroutine, and game input is paused while it is open. Submitted text
 * goes into a history the arrow keys browse. It is then split into a command name and arguments
 * and invoked by reflection, and the output and any error are added to the on-screen list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using BetterTags;
using InControl;
using UnityEngine;

namespace Alsatix.Monocles
{
	public class ConsoleCommand : Attribute
	{
		public string FunctionName;
		public int NumArgs;
		/// <summary>
		/// ShouldList only decides whether the list command shows the name; hidden commands can
		/// still be run.
		/// </summary>
		public bool ShouldList = true;
	}
	
	public class CommandExecutor : MonoBehaviour 
	{
		public Dictionary<string, MethodInfo> BuiltInCommands;
		
		readonly List<string> _history = new List<string>();
		int _historyIdx = 0;
		
		bool _transitioning;
		bool _visible;

		public AnimationCurve Curve;
		public UIInput InputField;
		public Vector3 OffscreenLocation;
		public Vector3 OnscreenLocation;
		public UITextList OutputList;
		public Transform Root;
		
		StringBuilder CommandOutput = new StringBuilder(1000);
		
		public float TransitionTime;

		public void ClearOutput()
		{
			OutputList.Clear();
		}
		
		public List<string> GetCommandNames()
		{
			var toRet = new List<string>();
			foreach(var entry in BuiltInCommands)
			{
				// Reads the first ConsoleCommand attribute of each registered method to honour
				// ShouldList.
				var attr = entry.Value.GetCustomAttributes(typeof(ConsoleCommand), false);
				var cmd = attr[0] as ConsoleCommand;
				if(cmd != null && cmd.ShouldList)
				{
					toRet.Add(entry.Key);
				}
			}
			
			return toRet;
		}

		void Start()
		{
			LoadBuiltinCommands();
			
			_visible = false;
			Root.gameObject.SetActive(false);
			Root.transform.localPosition = OffscreenLocation;
		}
		
		void LoadBuiltinCommands()
		{
			BuiltInCommands = new Dictionary<string, MethodInfo>();
			var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach(var assembly in allAssemblies)
			{
				var allTypes = assembly.GetTypes();
				foreach(var type in allTypes)
				{
					var allMethods = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
					foreach(var method in allMethods)
					{
						var attribs = method.GetCustomAttributes(typeof(ConsoleCommand), false);
						if(attribs.Length == 0)
							continue;
						
						var attr = (ConsoleCommand)attribs[0];
						// Names are lower-cased for case-insensitive lookup; a later method with
						// the same name replaces an earlier one.
						BuiltInCommands[attr.FunctionName.ToLower()] = method;
					}
				}
			}
		}

		void Update()
		{
			if(Input.GetKeyDown(KeyCode.BackQuote))
			{
				ToggleVisibility();
			}
			
			if(!_visible)
				return;
			
			if(Input.GetKeyDown(KeyCode.UpArrow))
			{
				HistoryMove(-1);
			}
			else if(Input.GetKeyDown(KeyCode.DownArrow))
			{
				HistoryMove(1);
			}
		}
		
		void HistoryMove(int inc)
		{
			// The index runs from 0 to the history count, where the count stands for a fresh empty
			// line. With three entries and the index at 3, Up moves to 2 and shows the newest
			// command; Down from 2 returns to 3 and clears the field.
			_historyIdx += inc;
			
			if(_historyIdx >= _history.Count)
			{
				InputField.value = string.Empty;
				_historyIdx = _history.Count;
			}
			// make sure this can't get too low
			else if(_historyIdx < 0)
			{
				_historyIdx = 0;
				InputField.value = _history.Count > 0 ? _history[0] : string.Empty;
			}
			else
			{
				InputField.value = _history[_historyIdx];
			}
		}
		
		void ToggleVisibility()
		{
			// Ignoring presses during a slide keeps two coroutines from moving the root at once.
			if(_transitioning)
				return;
			
			StartCoroutine(Toggle());
		}
		
		IEnumerator Toggle()
		{			
			_transitioning = true;
			
			// if becoming visible, activate the root
			if(!_visible)
			{
				// The root must be active before sliding in so it is drawn; it is only deactivated
				// once sliding out has finished.
				Root.gameObject.SetActive(true);
			}
			
			// do transition
			var start = Root.transform.localPosition;
			var target = _visible ? OffscreenLocation : OnscreenLocation;
			
			float time = 0f;
			while(time < TransitionTime)
			{
				time += Time.deltaTime;
				
				float perc = Mathf.Clamp01(time / TransitionTime);
				float val = Curve.Evaluate(perc);
				// Blends from the start toward the target by the curve value, so the curve shapes
				// the easing; perc is clamped so a frame past TransitionTime reads the curve's end
				// rather than beyond it.
				Root.transform.localPosition = val*target + (1-val)*start;
				
				yield return null;
			}
			
			// deactive if hidden
			if(_visible)
			{
				Root.gameObject.SetActive(false);
			}
			
			_visible = !_visible;
			_transitioning = false;
			
			InputField.isSelected = _visible;
			// Game input is paused while the console is open so typed keys do not also drive the
			// game.
			EnableGameInput(!_visible);
		}
		
		void EnableGameInput(bool val)
		{
			var input = TagSystem.GameObjectForTag("input_updater").GetComponent<InControlManager>();
			input.PauseProcessing(!val);
		}
		
		public void OnSubmit()
		{
			var txt = InputField.value;
			_history.Add(txt);
			// Submitting resets browsing to the empty slot past the newest entry.
			_historyIdx = _history.Count;
			
			SubmitCommand(txt.Trim());
			InputField.value = string.Empty;
		}
		
		void SubmitCommand(string toSubmit)
		{
			var split = toSubmit.Trim().Split(' ', '\t');
			if(split.Length > 0 && BuiltInCommands.ContainsKey(split[0].ToLower()))
			{
				var cmd = BuiltInCommands[split[0].ToLower()];
				
				// remove first entry to handle commands with a bunch of arguments
				var arr = new string[split.Length-1];
				Array.Copy(split, 1, arr, 0, split.Length-1);
				object result;
				try
				{
					// Commands are invoked as static methods with the argument words and the
					// shared output buffer; an exception thrown inside a command becomes result
					// -1.
					result = cmd.Invoke(null, new object[] {arr, CommandOutput});
				}
				catch(TargetInvocationException)
				{
					result = -1;
				}
				
				OutputList.Add("[FFFF00]> " + toSubmit + "[-]");
				if(CommandOutput.Length > 0)
				{
					OutputList.Add(CommandOutput.ToString() + "\n");
					
					// clear the output and set up for next run-- this means that items that
					// append must do so with an append line to terminate
					CommandOutput.Remove(0, CommandOutput.Length);
				}
				
				// Every command must return an int, since the result is unboxed here.
				var iResult = (int)result;
				if(iResult != 0)
				{
					OutputList.Add("Error excuting console command");
				}
			}
			else if(split.Length > 0)
			{
				OutputList.Add("Unknown command: " + split[0].ToLower());
			}
			else
			{
				OutputList.Add(">");
			}
		}
	}
}
