// The start: does Unity's part and no more. A scene object holds SurrealDORRANOLogin; the engine
// stand-in runs frames for ten seconds of game time (about one real second), then the program quits.
using UnityEngine;

new GameObject("SurrealDORRANOLogin").AddComponent<SurrealDORRANOLogin>();
EngineHost.RunFor(10f);
