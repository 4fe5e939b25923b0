// PouSmash's start: plays the Unity player's part (the player loop and the typed commands: look, click, tap, wait)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Navigation.Models;
using UnityEngine;
using UnityEngine.UI;
using static PouSmashPlayer.Inspector;

namespace PouSmashPlayer
{
    /// <summary>
    /// Commands run through Execute, which sets Out to the caller's writer before each command, so
    /// everything Run, Look, Click and Describe print goes to that writer and not straight to the
    /// console.
    /// </summary>
    public static class Program
    {
        // Where the commands print (the tests capture it).
        private static TextWriter Out = Console.Out;

        /// <summary>
        /// Reads commands until standard input ends (ReadLine returns null), so a piped script file
        /// replays a whole session; blank lines and lines starting with # are skipped as comments.
        /// </summary>
        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0 && !line.Trim().StartsWith("#"))
                {
                    // Echoing the trimmed command first lets a transcript show which command
                    // produced each following line.
                    Console.WriteLine("> " + line.Trim());
                    Execute(line, Console.Out);
                }
            }
            // Reached only at the end of input; no command leaves the loop.
            Engine.Quit();
        }

        // What the Unity player does at launch: the scenes and prefabs, then "Loading".
        public static void Start()
        {
            // Scenes and character prefabs are registered before any scene is asked for, so they
            // already exist by the time Loading is requested.
            Scenes.Register();
            Prefabs.RegisterCharacters();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
            // Unity finishes a LoadScene on a later frame, so one step lets the Loading scene come
            // in before the first command runs.
            Engine.Step();
        }

        // One command line (look, click, tap, wait), printing to output.
        // A touch at that point for one frame; the finger lifts in the next frame.
        public static void Tap(Vector2 at)
        {
            // Began and Ended share one position, so the touch has no movement; a tap therefore
            // costs two steps.
            Input.SetTouches(new Touch { position = at, phase = TouchPhase.Began });
            Engine.Step();
            Input.SetTouches(new Touch { position = at, phase = TouchPhase.Ended });
            Engine.Step();
        }

        /// <summary>
        /// Exceptions that reach this call, such as float.Parse on a bad wait argument or
        /// Enum.Parse in Convert, are printed with the command, so one bad line does not end the
        /// session.
        /// </summary>
        public static void Execute(string line, TextWriter output)
        {
            Out = output;
            // Repeated spaces give no empty words; Main never passes a blank line, so Run always
            // gets at least one word from it.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Engine.OnLoop(() => Run(words));
            }
            catch (Exception e)
            {
                Out.WriteLine($"Player: {line.Trim()} failed: {e}");
            }
        }

        private static void Run(string[] w)
        {
            // Each case checks the word count in its when clause; a known command with the wrong
            // count, such as "tap" alone, falls to default and prints the usage line.
            switch (w[0])
            {
                case "look":
                    Look();
                    break;
                // Words after the method name are joined back into one argument, so "click X M a
                // b" passes "a b".
                case "click" when w.Length >= 3:
                    Click(w[1], w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null);
                    Engine.Step();
                    break;
                case "tap" when w.Length == 2:
                    // A script class or object name is tried through Targets first; the Named
                    // fallback finds an object of that name when Targets yields no component for
                    // it.
                    GameObject target = Targets(w[1]).Select(c => c.gameObject).FirstOrDefault() ?? Named(w[1]).FirstOrDefault();
                    if (target == null)
                    {
                        Out.WriteLine($"Player: nothing active is called {w[1]}");
                        Engine.Step();
                        break;
                    }
                    // A tap on a UI element clicks it (a button presses only while enabled and interactable).
                    var clicked = Components(target).OfType<UnityEngine.EventSystems.IPointerClickHandler>().ToArray();
                    // Every click handler on the object is called with a fresh PointerEventData
                    // that carries no screen position.
                    foreach (var handler in clicked)
                        handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
                    // Only an object with no click handler gets a real touch, at its world
                    // position used as the screen point with z dropped.
                    if (clicked.Length > 0)
                    {
                        Engine.Step();
                        break;
                    }
                    Tap(target.transform.position);
                    break;
                case "drag" when w.Length == 3:
                    // A drag from one object dropped on another: the drop handlers of the second get the first.
                    GameObject dragged = Targets(w[1]).Select(c => c.gameObject).FirstOrDefault() ?? Named(w[1]).FirstOrDefault();
                    var drop = new UnityEngine.EventSystems.PointerEventData { pointerDrag = dragged };
                    // Every active object named like the second word gets the drop, unless NAME#N
                    // picks one of them.
                    foreach (var handler in Named(w[2]).SelectMany(Components).OfType<UnityEngine.EventSystems.IDropHandler>())
                        handler.OnDrop(drop);
                    Engine.Step();
                    break;
                case "type" when w.Length >= 2:
                    // What the user types into an input field (no text: the field is emptied).
                    InputField field = Named(w[1]).Select(go => go.GetComponent<InputField>()).FirstOrDefault(f => f != null);
                    if (field == null)
                        Out.WriteLine($"Player: no active input field is called {w[1]}");
                    else
                        field.text = string.Join(" ", w.Skip(2));
                    Engine.Step();
                    break;
                case "wait" when w.Length == 2:
                    // Parsing with the invariant culture makes "0.5" half a second whatever the
                    // machine's locale.
                    Engine.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                default:
                    // The usage line lists every command Run knows.
                    Out.WriteLine("Player: commands are look | click OBJECT METHOD [ARG] | tap OBJECT | drag OBJECT ONTO | type FIELD [TEXT] | wait SECONDS");
                    break;
            }
        }

        // NAME#N is the Nth of several active objects so named (from 1, in the order they were made, as look lists them).
        private static IEnumerable<GameObject> Named(string name)
        {
            // The # counts only after the first character and only when what follows parses as an
            // integer above zero: "Item#2" picks the second Item, while "#2", "Item#x" or "Item#0"
            // are matched as whole names.
            int hash = name.LastIndexOf('#');
            int nth = hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) ? n : 0;
            name = nth > 0 ? name.Substring(0, hash) : name;
            // Matching the "(Clone)" suffix too lets a prefab's name find its Instantiated copies;
            // FindObjectsOfType returns active objects only.
            var named = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(go => go.name == name || go.name == name + "(Clone)");
            // When N is larger than the number of matches the result is empty, so callers report
            // that nothing was found.
            return nth > 0 ? named.Skip(nth - 1).Take(1) : named;
        }

        // The active scripts of the objects so named, and the active scripts of that class.
        private static IEnumerable<Component> Targets(string name) =>
            Named(name).SelectMany(Components).Concat(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(mb => Bases(mb.GetType()).Any(t => t.Name == name)));

        /// <summary>
        /// Walks from the concrete type up to but not including MonoBehaviour, so the game's base
        /// classes count and Unity's do not; for a component that is not a MonoBehaviour the walk
        /// goes on to object.
        /// </summary>
        private static IEnumerable<Type> Bases(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                yield return t;
        }

        // What a button wired to METHOD does: the call, with the argument converted to the parameter's type.
        private static void Click(string name, string method, string arg)
        {
            // The targets are tried in order; the first component with a method of that name and
            // the right parameter count (none without ARG, one with it) is the only one called.
            foreach (Component c in Targets(name))
            {
                // With Bases going from the concrete type upward and DeclaredOnly per level, a
                // subclass's method is found before a base method of the same name; private
                // methods count too.
                MethodInfo m = Bases(c.GetType()).SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .FirstOrDefault(mi => mi.Name == method && mi.GetParameters().Length == (arg == null ? 0 : 1));
                if (m == null)
                    continue;
                // A button the game has switched off presses nothing, as a tap on it.
                if (c.GetComponent<Button>() is Button button && !Pressable(button))
                {
                    Out.WriteLine($"Player: {name} is disabled");
                    return;
                }
                // The single argument is converted to the parameter's type, for example "3" to an
                // int parameter or "Fire" to an enum member.
                object[] args = arg == null ? null : new[] { Convert(arg, m.GetParameters()[0].ParameterType) };
                try
                {
                    // Invoking an iterator method only builds its IEnumerator and runs none of its
                    // body, so it is started as a coroutine on its own component.
                    if (m.Invoke(c, args) is IEnumerator routine && c is MonoBehaviour mb)
                        mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    // A throw inside the called method is reported through its inner exception,
                    // and the command still ends here.
                    Out.WriteLine("Exception: " + e.InnerException);
                }
                return;
            }
            // Reached only when no target had a matching method.
            Out.WriteLine($"Player: no active {name} has {method}({(arg == null ? "" : "ARG")})");
        }

        // Whether a press reaches the button's onClick, as its OnPointerClick decides.
        private static bool Pressable(Button button) => button.isActiveAndEnabled && button.IsInteractable();

        /// <summary>
        /// Enums are parsed case-insensitively by member name or number; other types go through
        /// ChangeType with the invariant culture, so "1.5" becomes a float 1.5 and "true" a bool.
        /// </summary>
        private static object Convert(string arg, Type type) =>
            type.IsEnum ? Enum.Parse(type, arg, true) : System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);

        // The open screens with their active buttons and texts, and in play the wave, enemies, base health, chi and spells.
        private static void Look()
        {
            // Game time to two decimals shows in a transcript how far each wait moved the clock.
            Out.WriteLine($"time {Time.time:0.00}s");
            // Views already described as a manager's screens are kept here so the popup pass below
            // does not print them twice.
            var shown = new HashSet<Component>();
            foreach (ContentManagerBase manager in UnityEngine.Object.FindObjectsOfType<ContentManagerBase>())
                foreach (var entry in manager.Definitions.Where(d => d.Value != null && d.Value.gameObject.activeInHierarchy))
                {
                    // The manager's class name gives the kind: a class named XManager prints "x".
                    string kind = manager.GetType().Name.Replace("Manager", "").ToLowerInvariant();
                    Describe($"{kind} {Canonical(entry.Key)} {entry.Value.GetType().Name}{(manager.ActiveView == entry.Value ? " (active)" : "")}", entry.Value);
                    shown.Add(entry.Value);
                }
            // Popups that no manager's definitions hold are listed as overlays.
            foreach (MonoBehaviour overlay in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(mb => mb.GetType().Name.EndsWith("PopupView") && !shown.Contains(mb)))
                Describe("overlay " + overlay.GetType().Name, overlay);

            // Scripts from the game's assembly that are not screens, sit under no screen and have
            // click handlers are printed as one line per type, however many instances exist.
            foreach (var hud in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(mb => mb.GetType().Assembly == typeof(ContentBase).Assembly && !(mb is ContentBase) && mb.GetComponentInParent<ContentBase>() == null && Clicks(mb.GetType()).Any())
                .GroupBy(mb => mb.GetType()))
                Out.WriteLine($"hud {hud.Key.Name} click: {string.Join(", ", Clicks(hud.Key))}");

            // The game's singleton is read by name through reflection, and the fields below are
            // reached the same way by name.
            object pouSmash = T("PouSmash")?.GetProperty("Instance")?.GetValue(null);
            // What the tutorial points at: its arrow, and the objects it lifts above its dark background.
            string[] lifted = UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.overrideSorting && c.sortingLayerName == "Foreground").Select(c => c.name).ToArray();
            var arrow = Get(Get(Get(pouSmash, "TutorialManager"), "TutorialMarkersView"), "ImageMarker") as Component;
            if (lifted.Length > 0 || (arrow != null && arrow.gameObject.activeInHierarchy))
                Out.WriteLine($"tutorial: arrow {(arrow != null && arrow.gameObject.activeInHierarchy ? "at " + arrow.transform.position : "hidden")}; lifts {string.Join(", ", lifted)}");
            // Outside play, meaning no active game panel, only the chi amount is printed, and only
            // while its controller is active.
            if (!(Get(pouSmash, "GamePanelView") is Component game) || !game.gameObject.activeInHierarchy)
            {
                if (Get(pouSmash, "ChiEnergyController") is Component chi && chi.gameObject.activeInHierarchy)
                    Out.WriteLine($"chi {Get(Get(chi, "ChiEnergyAmountText"), "text")}");
                return;
            }
            Out.WriteLine($"play: state {Get(game, "CurrentGameState")}, level {Get(Get(Get(pouSmash, "LevelController"), "CurrentLevel"), "id")}, " +
                $"wave {Get(Get(game, "WaveManager"), "CurrentWaveNumber")}, base health {Get(Get(Get(pouSmash, "CommonUiController"), "BaseHealthController"), "CurrentBaseHealth")}, " +
                $"chi {Get(Get(pouSmash, "ChiEnergyController"), "CurrentChiEnergyAmount")}");
            if (Get(game, "SpellAmountDict") is IDictionary spells)
                Out.WriteLine("  spells: " + string.Join(", ", spells.Keys.Cast<object>().Select(k => $"{k}={spells[k]}")));
            if (Get(Get(pouSmash, "CommonUiController"), "SpellSlots") is IList slots)
                Out.WriteLine("  slots: " + string.Join(", ", slots.OfType<Component>().Select(s => $"{s.name}={Get(s, "PlayerSpellType")} ({Get(Get(s, "SpellAmountText"), "text")})")));
            // The "m &&" test uses Unity's object truth check, so destroyed missiles still held in
            // the list are skipped; drops, the boss and enemies below are filtered the same way.
            if (Get(game, "SpawnedThrowables") is IList throwables)
                foreach (Component missile in throwables.OfType<Component>().Where(m => m && m.gameObject.activeInHierarchy))
                    Out.WriteLine($"  missile {missile.name} at {missile.transform.position}");
            if (Get(game, "SpawnedDroppables") is IList drops)
                foreach (Component drop in drops.OfType<Component>().Where(d => d && d.gameObject.activeInHierarchy))
                    Out.WriteLine($"  drop {drop.name} at {drop.transform.position}");
            if (Get(game, "SpawnedBoss") is Component boss && boss)
                Out.WriteLine($"  boss {boss.name} at {boss.transform.position}");
            if (Get(game, "SpawnedEnemiesDict") is IDictionary enemies)
                foreach (Component enemy in enemies.Values.OfType<Component>().Where(e => e && e.gameObject.activeInHierarchy))
                    Out.WriteLine($"  enemy {enemy.name} #{Get(enemy, "EnemyId")} {Get(enemy, "EnemyType")} at {enemy.transform.position}");
        }

        // A screen's first name in the enum (the others are the names scripts also use for it).
        private static string Canonical(Enum value) =>
            value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null).Equals(value)).Name;

        /// <summary>
        /// GetComponentsInChildren searches active children only, so hidden buttons and texts are
        /// left out, while "(disabled)" marks a button that is shown but would not press.
        /// </summary>
        private static void Describe(string title, Component view)
        {
            Out.WriteLine(title);
            Button[] buttons = view.GetComponentsInChildren<Button>();
            if (buttons.Length > 0)
                Out.WriteLine("  buttons: " + string.Join(", ", buttons.Select(b => b.name + (Pressable(b) ? "" : " (disabled)") +
                    (b.GetComponentInChildren<Assets.Scripts.Helpers.Level.LockBehaviour>() != null ? " (lock shown)" : ""))));
            // Empty texts are skipped and line breaks flattened so each section stays on one
            // output line.
            Text[] texts = view.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)).ToArray();
            if (texts.Length > 0)
                Out.WriteLine("  texts: " + string.Join("; ", texts.Select(t => $"{t.name}={t.text.Replace("\n", " ")}")));
            InputField[] fields = view.GetComponentsInChildren<InputField>();
            if (fields.Length > 0)
                Out.WriteLine("  fields: " + string.Join("; ", fields.Select(f => $"{f.name}={f.text}")));
            Slider[] sliders = view.GetComponentsInChildren<Slider>();
            if (sliders.Length > 0)
                Out.WriteLine("  sliders: " + string.Join("; ", sliders.Select(sl => $"{sl.name}={sl.value:0.00}")));
            // The click list names the handlers that "click VIEW METHOD" can call on this view.
            if (Clicks(view.GetType()).Any())
                Out.WriteLine("  click: " + string.Join(", ", Clicks(view.GetType())));
        }

        // The handlers a scene's buttons are wired to (On...Click...).
        private static IEnumerable<string> Clicks(Type type) =>
            Bases(type).TakeWhile(t => t != typeof(PopupView) && t != typeof(ContentBase))
                .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.Name.StartsWith("On") && m.Name.Contains("Click")).Select(m => m.Name).Distinct();
    }
}
