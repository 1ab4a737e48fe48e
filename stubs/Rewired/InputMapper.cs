// A small replacement of the input library written for this project: InputMapper, which binds an action to the next input of a map's controller.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Start(context) listens, from the next input frame on, for the first key, mouse button, joystick
    /// button or joystick axis pushed past half on the controller of context.controllerMap, and binds it
    /// to context.actionId. The binding goes into the context map, replacing actionElementMapToReplace
    /// when that stands in it. A binding to the same element in that map (in the
    /// same category of every player's maps with checkForConflictsWithAllPlayers; bindings of the same
    /// action only with checkForConflictsWithSelf) raises ConflictFoundEvent and waits for its answer.
    /// The InputManager ticks running mappers every frame.
    /// </summary>
    public class InputMapper
    {
        /// <summary>
        /// Only Cancel and Replace exist in this stub, while the library's ConflictResponse also
        /// has Add, which binds the new input and keeps the conflicting bindings.
        /// </summary>
        public enum ConflictResponse { Cancel, Replace }

        public class Options
        {
            /// <summary>Seconds of listening before CanceledEvent; 0 listens forever.</summary>
            public float timeout = 5f;
            public bool checkForConflictsWithSelf = true;
            public bool checkForConflictsWithAllPlayers;
            // Mouse axes are never bound, and keys are bound alone, whatever these say.
            public bool ignoreMouseXAxis = true;
            public bool ignoreMouseYAxis = true;
            public bool allowKeyboardKeysWithModifiers = true;
        }

        public class Context
        {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        public class Assignment
        {
            public int actionId;
            public int elementIdentifierId;
            public ControllerElementType elementType;
            public KeyCode keyCode;
            public Pole axisContribution;
            public AxisRange axisRange;
        }

        public class InputMappedEventData { public ActionElementMap actionElementMap; }

        public class ConflictFoundEventData
        {
            public Assignment assignment;
            public Action<ConflictResponse> responseCallback;
        }

        public class ErrorEventData { }

        public class CanceledEventData { }

        public class StoppedEventData { }

        static readonly List<InputMapper> running = new List<InputMapper>();

        public Options options { get; } = new Options();

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<ErrorEventData> ErrorEvent;
        public event Action<CanceledEventData> CanceledEvent;
        public event Action<StoppedEventData> StoppedEvent;

        Context context;
        float elapsed;
        int startFrame;
        bool waitingForAnswer;

        public void Start(Context context)
        {
            if (context == null || context.controllerMap == null || ReInput.mapping.GetAction(context.actionId) == null)
            {
                ErrorEvent?.Invoke(new ErrorEventData());
                return;
            }
            this.context = context;
            elapsed = 0f;
            startFrame = ReInput.frame;
            waitingForAnswer = false;
            if (!running.Contains(this))
            {
                running.Add(this);
            }
        }

        public void Stop()
        {
            if (running.Remove(this))
            {
                context = null;
                StoppedEvent?.Invoke(new StoppedEventData());
            }
        }

        internal static void TickAll()
        {
            foreach (InputMapper mapper in running.ToArray())
            {
                if (running.Contains(mapper))
                {
                    mapper.Tick();
                }
            }
        }

        internal static void Clear()
        {
            running.Clear();
        }

        void Tick()
        {
            if (waitingForAnswer)
            {
                return;
            }
            elapsed += Time.unscaledDeltaTime;
            if (options.timeout > 0f && elapsed >= options.timeout)
            {
                CanceledEvent?.Invoke(new CanceledEventData());
                Stop();
                return;
            }
            Assignment assignment = ReInput.frame > startFrame ? Listen() : null;
            if (assignment == null)
            {
                return;
            }
            Context current = context;
            ControllerMap target = current.controllerMap;
            List<ActionElementMap> conflicts = FindConflicts(target, assignment, current.actionElementMapToReplace);
            if (conflicts.Count == 0)
            {
                Assign(current, target, assignment);
                return;
            }
            waitingForAnswer = true;
            ConflictFoundEvent?.Invoke(new ConflictFoundEventData
            {
                assignment = assignment,
                responseCallback = response =>
                {
                    waitingForAnswer = false;
                    if (response == ConflictResponse.Cancel)
                    {
                        return;
                    }
                    foreach (ActionElementMap conflict in conflicts)
                    {
                        conflict.controllerMap.DeleteElementMap(conflict.id);
                    }
                    Assign(current, target, assignment);
                }
            });
        }

        Assignment Listen()
        {
            Controller controller = context.controllerMap.controller;
            foreach (int element in controller.ElementsDown())
            {
                if (controller.type == ControllerType.Mouse && !controller.IsButton(element))
                {
                    continue;
                }
                Assignment assignment = new Assignment
                {
                    actionId = context.actionId,
                    elementIdentifierId = element,
                    elementType = controller.IsButton(element) ? ControllerElementType.Button : ControllerElementType.Axis,
                    keyCode = controller.type == ControllerType.Keyboard ? (KeyCode)element : KeyCode.None,
                    axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive,
                    axisRange = AxisRange.Full
                };
                if (assignment.elementType == ControllerElementType.Axis && context.actionRange != AxisRange.Full)
                {
                    assignment.axisRange = controller.GetElementValue(element) > 0f ? AxisRange.Positive : AxisRange.Negative;
                }
                return assignment;
            }
            return null;
        }

        List<ActionElementMap> FindConflicts(ControllerMap target, Assignment assignment, ActionElementMap replaced)
        {
            IEnumerable<ControllerMap> maps = new[] { target };
            if (options.checkForConflictsWithAllPlayers)
            {
                maps = maps.Concat(ReInput.players.AllPlayers.SelectMany(p => p.controllers.maps.GetAllMapsInCategory(target.categoryId, target.controllerType)));
            }
            return maps.Distinct().SelectMany(m => m.elementMaps)
                .Where(e => e != replaced && e.elementIdentifierId == assignment.elementIdentifierId && (options.checkForConflictsWithSelf || e.actionId != assignment.actionId))
                .ToList();
        }

        void Assign(Context current, ControllerMap target, Assignment assignment)
        {
            if (current.actionElementMapToReplace != null && target == current.actionElementMapToReplace.controllerMap)
            {
                target.DeleteElementMap(current.actionElementMapToReplace.id);
            }
            ActionElementMap mapped = target.Add(assignment.actionId, assignment.elementIdentifierId, assignment.elementType, assignment.axisContribution, assignment.axisRange);
            InputMappedEvent?.Invoke(new InputMappedEventData { actionElementMap = mapped });
            if (context == current)
            {
                Stop();
            }
        }
    }
}
