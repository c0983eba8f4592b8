/*
 * Provides the base for named AI states, with empty Enter, Execute and Exit hooks and
 * configuration from id/data string pairs. Initialize writes each pair into the instance field
 * whose name matches the id.
 */
using System;
using UnityEngine;

namespace DarkMachine.AI
{
    [System.Serializable]
    public class AIStateVariable
    {
        public string id;
        public string data;
    }
    public class AIStateComponent
    {
        public virtual string name { get { return "null"; } }

        public virtual void Initialize(AIGameEntity e, AIStateVariable[] variables, string[] args = null)
        {
            foreach (var v in variables)
            {
                this.SetValueById(v.id, v.data);
            }
        }

        public void SetValueById(string id, string data)
        {
            // Searches public and private instance fields. An unknown id is ignored silently. A
            // string that cannot convert to the field's type, such as "abc" for a float field,
            // only logs a warning.
            var field = this.GetType().GetField(id, System.Reflection.BindingFlags.Instance |
                                                        System.Reflection.BindingFlags.Public |
                                                        System.Reflection.BindingFlags.NonPublic);

            if (field == null)
            {
                return;
            }

            var type = field.FieldType;

            try
            {

                var convertedValue = Convert.ChangeType(data, type);
                field.SetValue(this, convertedValue);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"Failed to set field '{id}': {ex.Message}");
            }
        }


        public virtual void Enter(AIGameEntity e, string[] args = null) { }

        public virtual void Execute(AIGameEntity e, string[] args = null) { }

        public virtual void Exit(AIGameEntity e, string[] args = null) { }

        public virtual void SetTarget(Vector3 v) { }

        public virtual void SetData(string[] args) { }
    }
}
