// Stand-in for the Ink runtime (Ink.Runtime.Story): every member hands on to an inkjs Story object
// running in one shared Jint engine that loads node_modules/inkjs/dist/ink.js once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    public class Story
    {
        public delegate void VariableObserver(string variableName, object newValue);

        static Engine engine;
        static readonly object engineLock = new();

        readonly JsValue js;

        public VariablesState variablesState { get; }
        public StoryState state { get; }

        public Story(string json)
        {
            lock (engineLock)
            {
                engine ??= CreateEngine();
                js = engine.Construct(engine.Evaluate("inkjs.Story"), json);
            }
            variablesState = new VariablesState(this);
            state = new StoryState(this);
        }

        static Engine CreateEngine()
        {
            var created = new Engine();
            created.Execute(File.ReadAllText(FindInkJs()));
            // Lists a Map's entries as [key, value, isContainer] triples.
            created.Execute("function namedEntries(m) { var r = []; m.forEach(function (v, k) " +
                "{ r.push([k, v, v != null && v.namedContent instanceof Map]); }); return r; }");
            return created;
        }

        /// <summary>
        /// Looks for node_modules/inkjs from the working folder and the program's folder upwards.
        /// </summary>
        static string FindInkJs()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "node_modules", "inkjs", "dist", "ink.js");
                    if (File.Exists(path))
                        return path;
                }
            }
            throw new FileNotFoundException("node_modules/inkjs/dist/ink.js not found; run npm ci");
        }

        internal JsValue Get(JsValue target, string name)
        {
            lock (engineLock) return target.AsObject().Get(name);
        }

        internal JsValue Call(JsValue target, string method, params JsValue[] args)
        {
            lock (engineLock) return engine.Invoke(target.AsObject().Get(method), target, args);
        }

        internal JsValue NamedEntries(JsValue map)
        {
            lock (engineLock) return engine.Invoke("namedEntries", map);
        }

        internal JsValue Wrap(object value)
        {
            lock (engineLock) return JsValue.FromObject(engine, value);
        }

        internal static object ToClr(JsValue value)
        {
            if (value.IsBoolean()) return value.AsBoolean();
            if (value.IsString()) return value.AsString();
            if (value.IsNumber())
            {
                double d = value.AsNumber();
                // A whole number comes back as int even when the ink variable holds a float, so a
                // float set to 2.0 reads as int 2, whereas Ink returns a float for a float
                // variable.
                return d == Math.Floor(d) ? (int)d : (float)d;
            }
            if (value.IsNull() || value.IsUndefined()) return null;
            // Any other value, an ink list included, comes back as its JavaScript string, whereas
            // Ink gives the runtime object, such as an InkList for a list variable.
            return value.ToString();
        }

        internal JsValue Js => js;

        public bool canContinue => Get(js, "canContinue").AsBoolean();

        public string currentText => ToClr(Get(js, "currentText")) as string;

        public List<string> currentTags => Strings(Get(js, "currentTags")) ?? new List<string>();

        public List<Choice> currentChoices
        {
            get
            {
                var list = new List<Choice>();
                var choices = Get(js, "currentChoices").AsArray();
                for (uint i = 0; i < choices.Length; i++)
                {
                    var c = choices[i];
                    list.Add(new Choice
                    {
                        text = Get(c, "text").AsString(),
                        sourcePath = Get(c, "sourcePath").AsString(),
                        index = (int)Get(c, "index").AsNumber()
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Each read wraps the inkjs object anew, so two reads are not the same reference, unlike
        /// Ink, which returns its one main container; namedContent is likewise rebuilt into a new
        /// dictionary on each read.
        /// </summary>
        public Container mainContentContainer => new Container(this, Get(js, "mainContentContainer"));

        public string Continue() => Call(js, "Continue").AsString();

        public void ChooseChoiceIndex(int choiceIdx) => Call(js, "ChooseChoiceIndex", choiceIdx);

        public void ChoosePathString(string path, bool resetCallstack = true) =>
            Call(js, "ChoosePathString", path, resetCallstack);

        public List<string> TagsForContentAtPath(string path) =>
            Strings(Call(js, "TagsForContentAtPath", path));

        public void ObserveVariable(string variableName, VariableObserver observer)
        {
            Action<string, JsValue> callback = (name, value) => observer(name, ToClr(value));
            Call(js, "ObserveVariable", variableName, Wrap(callback));
        }

        List<string> Strings(JsValue value)
        {
            if (value.IsNull() || value.IsUndefined())
                return null;
            var array = value.AsArray();
            var list = new List<string>();
            for (uint i = 0; i < array.Length; i++)
                list.Add(array[i].AsString());
            return list;
        }
    }

    public class Choice
    {
        public string text;
        public string sourcePath;
        public int index;
    }

    public class VariablesState
    {
        readonly Story story;

        internal VariablesState(Story story) => this.story = story;

        JsValue Js => story.Get(story.Js, "variablesState");

        public object this[string variableName]
        {
            get => Story.ToClr(story.Call(Js, "$", variableName));
            set => story.Call(Js, "$", variableName, story.Wrap(value));
        }
    }

    public class StoryState
    {
        readonly Story story;

        internal StoryState(Story story) => this.story = story;

        JsValue Js => story.Get(story.Js, "state");

        public string currentPathString => Story.ToClr(story.Get(Js, "currentPathString")) as string;

        public string ToJson() => story.Call(Js, "ToJson").AsString();

        public void LoadJson(string json) => story.Call(Js, "LoadJson", json);
    }

    public interface INamedContent
    {
        string name { get; }
    }

    /// <summary>
    /// A named content object of inkjs; those with namedContent of their own are Containers.
    /// </summary>
    public class NamedContent : INamedContent
    {
        protected readonly Story story;
        protected readonly JsValue js;

        internal NamedContent(Story story, JsValue js)
        {
            this.story = story;
            this.js = js;
        }

        public string name => Story.ToClr(story.Get(js, "name")) as string;
    }

    public class Container : NamedContent
    {
        internal Container(Story story, JsValue js) : base(story, js) { }

        public Dictionary<string, INamedContent> namedContent
        {
            get
            {
                var result = new Dictionary<string, INamedContent>();
                var entries = story.NamedEntries(story.Get(js, "namedContent")).AsArray();
                for (uint i = 0; i < entries.Length; i++)
                {
                    var entry = entries[i].AsArray();
                    result[entry[0].AsString()] = entry[2].AsBoolean()
                        ? new Container(story, entry[1])
                        : new NamedContent(story, entry[1]);
                }
                return result;
            }
        }
    }
}
