// Stand-in for the phone's touchscreen and hardware Back key, which a desktop lacks.
// The left mouse button is the finger and the Escape key is Back. Both go through Touch and
// Back, which tests call too. Touches are fed to MonoGame's own touch panel, so
// TouchPanel.GetState() and its gestures see a real finger; Back is a button of an SDL virtual
// game controller, so GamePad.GetState(PlayerIndex.One) reads it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Block_Smasher
{
    public class PhoneInput : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();
        [DllImport(Sdl)] static extern uint SDL_GetMouseState(out int x, out int y);

        const int GameControllerType = 1;
        const int BackButton = 4;
        const int FingerId = 0;

        readonly Queue<KeyValuePair<TouchLocationState, Vector2>> touches = new Queue<KeyValuePair<TouchLocationState, Vector2>>();
        IntPtr joystick;
        int backPresses;
        bool backDown;
        bool escapeHeld;
        bool mouseDown;
        Vector2 mousePosition;

        public PhoneInput(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(GameControllerType, 6, 15, 0));
            // Key events, not polling, so a press shorter than a frame still counts; held keys repeat.
            Game.Window.KeyDown += (sender, e) => { if (e.Key == Keys.Escape && !escapeHeld) { escapeHeld = true; Back(); } };
            Game.Window.KeyUp += (sender, e) => { if (e.Key == Keys.Escape) escapeHeld = false; };
            base.Initialize();
        }

        /// <summary>Queues a finger event; one is fed each frame, so a tap's press is seen before its release.</summary>
        public void Touch(TouchLocationState state, Vector2 position)
        {
            touches.Enqueue(new KeyValuePair<TouchLocationState, Vector2>(state, position));
        }

        /// <summary>Queues a Back press; each one shows as pressed for exactly one frame.</summary>
        public void Back()
        {
            backPresses++;
        }

        public override void Update(GameTime gameTime)
        {
            // SDL's own event-fed mouse state: Mouse.GetState() asks the X server, which does not
            // always report motion while a button is held.
            int x, y;
            bool down = (SDL_GetMouseState(out x, out y) & 1) != 0;
            Vector2 position = new Vector2(x, y);
            if (down && !mouseDown)
                Touch(TouchLocationState.Pressed, position);
            else if (down && position != mousePosition)
                Touch(TouchLocationState.Moved, position);
            else if (!down && mouseDown)
                Touch(TouchLocationState.Released, position);
            mouseDown = down;
            mousePosition = position;

            if (touches.Count > 0)
            {
                KeyValuePair<TouchLocationState, Vector2> touch = touches.Dequeue();
                GameWindow window = (GameWindow)typeof(TouchPanel).GetField("PrimaryWindow", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                object panel = typeof(GameWindow).GetField("TouchPanelState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                typeof(TouchPanelState).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null)
                    .Invoke(panel, new object[] { FingerId, touch.Key, touch.Value });
            }

            // The button goes down for one frame, then up for at least one, so presses never merge.
            // SDL_JoystickUpdate makes the change seen by the next Update even when no events are pumped.
            if (backDown || backPresses > 0)
            {
                backDown = !backDown;
                if (backDown)
                    backPresses--;
                SDL_JoystickSetVirtualButton(joystick, BackButton, (byte)(backDown ? 1 : 0));
                SDL_JoystickUpdate();
            }
            base.Update(gameTime);
        }
    }
}
