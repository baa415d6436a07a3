// The Unity player's part: loads the boot view, runs the frames at 30 fps of game time and passes on the
// commands typed on stdin (show, click, type, slide, wait, quit). The game's logs go to stderr.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The save folder is the value after --data, or "save" under the working directory; it is created
// if missing before the player is reset onto it.
int d = Array.IndexOf(args, "--data");
var dataDir = Path.GetFullPath(d >= 0 ? args[d + 1] : "save");
Directory.CreateDirectory(dataDir);
Player.Reset(null, dataDir);
Player.Instantiate("Boot.prefab");
// Boot runs in half-second frames until Girl.Game.Initialized is set, giving up after 60 seconds
// of game time (120 frames); one more frame always follows.
for (float t = 0; !Girl.Game.Initialized && t < 60; t += 0.5f)
    Player.Run(0.5f);
Player.Run(0.5f);

string line;
// A null from ReadLine (end of stdin) ends the loop just as quit does; the line is trimmed, so a
// blank line becomes the empty command.
while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
{
    int sp = line.IndexOf(' ');
    // Splits at the first space: "type Login/Name Ann Lee" gives cmd "type" and rest "Login/Name
    // Ann Lee".
    var (cmd, rest) = sp < 0 ? (line, "") : (line[..sp], line[(sp + 1)..].Trim());
    // Continuing the example, Target tries the whole of rest, then "Login/Name Ann", then
    // "Login/Name"; that one is found, so arg is "Ann Lee".
    var (go, arg) = Target(rest);
    if (cmd is "click" or "type" or "slide" && go == null)
        Console.WriteLine("not found: " + rest);
    else
        try
        {
            switch (cmd)
            {
                case "show":
                    // Named gives duplicate root names the same #n suffixes that Find expects, so
                    // a printed path can be fed straight back to click.
                    foreach (var (root, path) in Named(Player.Roots))
                        if (root.activeSelf)
                            Show(root, path);
                    Console.WriteLine();
                    break;
                case "click":
                    Player.Click(go);
                    break;
                case "type":
                    // onEndEdit is invoked by hand so listeners run as if the user had finished
                    // typing.
                    var input = go.GetComponent<TMP_InputField>();
                    input.text = arg;
                    input.onEndEdit.Invoke(arg);
                    break;
                case "slide":
                    // The invariant culture makes "0.5" parse the same way in any locale; a
                    // missing Slider or a bad number throws and lands in the catch below.
                    go.GetComponent<Slider>().value = float.Parse(arg, CultureInfo.InvariantCulture);
                    break;
                case "wait":
                    // wait parses the whole of rest, not arg, as seconds.
                    Player.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("commands: show, click PATH, type PATH TEXT, slide PATH VALUE, wait SECONDS, quit");
                    break;
            }
        }
        catch (Exception e)
        {
            // Errors go to stderr, so stdout carries only replies.
            Console.Error.WriteLine(e);
        }
    // Each command is followed by a half-second frame so its effects settle before the next line
    // is read.
    Player.Run(0.5f);
}

// Siblings of one name are told apart as name, name#2, name#3...
static IEnumerable<(GameObject, string)> Named(IEnumerable<GameObject> nodes)
{
    // Counts every node in order, active or not: "Item, Item, Other, Item" gives Item, Item#2,
    // Other, Item#3. This keeps numbering stable whether or not a sibling is hidden.
    var seen = new Dictionary<string, int>();
    foreach (var n in nodes)
    {
        int k = seen[n.name] = seen.GetValueOrDefault(n.name) + 1;
        yield return (n, k == 1 ? n.name : n.name + "#" + k);
    }
}

static IEnumerable<GameObject> Children(GameObject go) =>
    Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject);

static GameObject Find(string path)
{
    GameObject go = null;
    IEnumerable<GameObject> level = Player.Roots;
    foreach (var seg in path.Split('/'))
    {
        // When nothing matches, FirstOrDefault returns a default tuple whose Item1 is null.
        go = Named(level).FirstOrDefault(n => n.Item2 == seg).Item1;
        if (go == null)
            return null;
        level = Children(go);
    }
    return go;
}

// The longest leading part (cut at a space) that names a node is the path; the rest is the argument.
static (GameObject, string) Target(string s)
{
    // i starts at the full length and then moves to each earlier space; LastIndexOf returning -1
    // ends the loop, and an empty string returns at once with no node.
    for (int i = s.Length; i > 0; i = s.LastIndexOf(' ', i - 1))
        if (Find(s[..i]) is { } go)
            return (go, s[i..].Trim());
    return (null, s);
}

static void Show(GameObject go, string path)
{
    var info = new List<string>();
    void Add<T>(Func<T, string> f) where T : Component
    {
        var c = go.GetComponent<T>();
        // An empty string from f means nothing to show; Image uses this when it has no sprite.
        if (c != null && f(c) != "")
            info.Add(f(c));
    }
    // Newlines become " | " so each node stays on one output line.
    string Quote(string s) => "\"" + s?.Replace("\n", " | ") + "\"";
    Add<Text>(c => Quote(c.text));
    Add<TextMeshProUGUI>(c => Quote(c.text));
    Add<TMP_InputField>(c => "input " + Quote(c.text));
    Add<Slider>(c => "slider " + c.value.ToString("0.##", CultureInfo.InvariantCulture));
    Add<Button>(c => c.interactable ? "[button]" : "[button off]");
    Add<Image>(c => c.sprite != null ? "<" + c.sprite.name + ">" : "");
    var kids = Children(go).Where(c => c.activeSelf).ToList();
    // RedDot children show up only as a flag on their parent and are not walked below.
    if (kids.Any(c => c.name.StartsWith("RedDot")))
        info.Add("(red dot)");
    // Nodes with nothing to show print no line, but their children are still walked.
    if (info.Count > 0)
        Console.WriteLine(path + "  " + string.Join(" ", info));
    foreach (var (c, name) in Named(Children(go)))
        if (c.activeSelf && !c.name.StartsWith("RedDot"))
            Show(c, path + "/" + name);
}
