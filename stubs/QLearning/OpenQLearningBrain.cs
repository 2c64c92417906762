// Replacement for the OpenQLearningBrain asset (a third-party Unity asset that is not served), written from
// QLearningAI's calls only: a tabular Q-learning brain with an epsilon-greedy choice, saved to a file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace QLearning
{
    /// <summary>A state: two are the same key when their strings and attributes are equal.</summary>
    [Serializable]
    public class State_Class : IEquatable<State_Class>
    {
        public string stateString = "";
        public List<string> state_attributes = new();

        public bool Equals(State_Class other) =>
            other != null && stateString == other.stateString && state_attributes.SequenceEqual(other.state_attributes);

        public override bool Equals(object obj) => Equals(obj as State_Class);
        public override int GetHashCode() => state_attributes.Aggregate(stateString?.GetHashCode() ?? 0, (h, a) => HashCode.Combine(h, a));
    }

    [Serializable]
    public class Open_QBrain_Class
    {
        public State_Class State = new();
        public List<string> Actions = new();
    }

    public class OpenQLearningBrain : MonoBehaviour
    {
        public float epsilon = 0.1f;
        public float learningRate = 0.1f;
        public float discountFactor = 0.9f;
        public string fileName = "open_qbrain.json";

        public List<Open_QBrain_Class> State_And_Actions = new();
        public Dictionary<State_Class, ConcurrentDictionary<string, float>> Open_QBrain_Container = new();

        private State_Class _lastState;
        private string _lastAction;

        private string FilePath => Path.Combine(Application.persistentDataPath, fileName);

        private sealed record SavedState(string State, List<string> Attributes, Dictionary<string, float> Values);

        /// <summary>Builds the table from the starting states, then from the saved table when there is one.</summary>
        public void InitializeQBrain()
        {
            Open_QBrain_Container = new Dictionary<State_Class, ConcurrentDictionary<string, float>>();
            foreach (var entry in State_And_Actions)
                Open_QBrain_Container[entry.State] = new ConcurrentDictionary<string, float>(entry.Actions.Distinct().Select(a => KeyValuePair.Create(a, 0f)));
            if (!File.Exists(FilePath)) return;
            try
            {
                foreach (var saved in JsonSerializer.Deserialize<List<SavedState>>(File.ReadAllText(FilePath)))
                    Open_QBrain_Container[new State_Class { stateString = saved.State, state_attributes = saved.Attributes ?? new() }] =
                        new ConcurrentDictionary<string, float>(saved.Values);
            }
            catch (JsonException e)
            {
                Debug.LogWarning("QBrain: saved table could not be read: " + e.Message);
            }
        }

        /// <summary>Epsilon-greedy over the state's actions; remembers the state and the action chosen.</summary>
        public string MakeAChoice(string stateString, List<string> stateAttributes)
        {
            var state = new State_Class { stateString = stateString, state_attributes = stateAttributes ?? new() };
            if (!Open_QBrain_Container.TryGetValue(state, out var values) || values.IsEmpty)
            {
                Debug.LogError("QBrain: no actions known for state " + stateString);
                return null;
            }
            var actions = values.ToArray();
            string action = UnityEngine.Random.value < epsilon
                ? actions[UnityEngine.Random.Range(0, actions.Length)].Key
                : actions.OrderByDescending(a => a.Value).First().Key;
            _lastState = state;
            _lastAction = action;
            return action;
        }

        /// <summary>One Q-learning step for the remembered state and action.</summary>
        public void UpdateReward(float reward, State_Class newState, bool isFinal)
        {
            if (_lastState == null || _lastAction == null || !Open_QBrain_Container.TryGetValue(_lastState, out var values)) return;
            float future = 0;
            if (!isFinal && newState != null && Open_QBrain_Container.TryGetValue(newState, out var next) && !next.IsEmpty)
                future = next.Values.Max();
            float old = values.GetValueOrDefault(_lastAction);
            values[_lastAction] = old + learningRate * (reward + discountFactor * future - old);
        }

        public void Save_Open_QBrain()
        {
            var saved = Open_QBrain_Container.Select(p => new SavedState(p.Key.stateString, p.Key.state_attributes, new Dictionary<string, float>(p.Value))).ToList();
            File.WriteAllText(FilePath, JsonSerializer.Serialize(saved));
        }
    }
}
