/*
 * Holds the porter's spoken lines as fixed string arrays, one for each moment of a ride: the call,
 * loading up, riding, jumping, arriving home or at the grave, getting off early and leaving. Lines
 * has no logic of its own, so choosing a line and replacing the placeholder are left to whoever
 * reads these arrays. The fields are public, static and readonly, which stops them from being
 * reassigned but not their elements from being overwritten, so callers should treat the contents
 * as fixed.
 */
namespace UterPorter
{
    /// <summary>
    /// Uter's voice. {name} is swapped for the porter's name when spoken.
    /// </summary>
    public static class Lines
    {
        /// <summary>Said the moment you call for him.</summary>
        public static readonly string[] Hello =
        {
            "You rang? Where to?", "Taxi for one Viking, is it?", "Again? Right. Hop on.",
            "{name}'s here. Try not to wriggle.", "Back already? Climb aboard.",
            "Did someone call an {name}?", "Your {name} has arrived. Look for the grumpy Dverger.",
            "Your driver, {name}, is now arriving. Grey cloak, bad mood.", "{name} here. Five stars, or I drop you in a bog.",
            "Surge pricing's on, mind. It's raining greylings.",
        };

        /// <summary>Said as he loads you on.</summary>
        public static readonly string[] PickUp =
        {
            "Up you get. Mind the beard.", "Fine. But I'm telling the other Dvergr about this.",
            "Climb on. Gently. I'm a porter, not a cart.", "Odin's eye, what have you been eating?",
            "Right. Hold on, and keep your elbows to yourself.", "On you hop, your majesty.",
            "If anyone asks, you're a very large sack of turnips.",
        };

        /// <summary>Said while you're riding.</summary>
        public static readonly string[] Riding =
        {
            "You know you have legs, yes? Two of them. Working ones.", "Lighter on the left, please. My left. Your other left.",
            "Stop kicking. I'm not a horse.", "Is that your knee in my kidney, or have you brought a hammer?",
            "Heavier than a troll and twice as chatty.", "Mighty Viking warrior, this one. Can't even walk home.",
            "Next time get a lox. The lox can carry you.", "If you dribble on my helmet, you're walking.",
            "Great heroes of the tenth world, chapter one: the piggyback.", "Don't pull my beard to steer. I know the way.",
            "Comfy up there? Wonderful. Delighted for you.", "Valhalla's halls will sing of this. Mockingly.",
            "Grip a bit looser. I'd like to breathe.", "You smell of greyling. Just so you know.",
            "Rate your {name} experience later. Hold on now.", "No, I don't take coin. I take complaints, and then I ignore them.",
            "Estimated arrival: whenever my knees say so.", "This is {name} Pool, by the way. Anyone we pass is getting on too.",
            "Please keep your arms inside the Dverger at all times.", "Your route has been updated. I've decided to go round the bog.",
            "Music? No. You get my breathing, and you'll like it.", "If you wanted luxury you should've booked {name} Black.",
        };

        /// <summary>Said on a jump.</summary>
        public static readonly string[] Jump =
        {
            "Hup! Hold on!", "Oof. You felt that? So did I.", "Over we go. My knees send their regards.", "Log. Jumped it. You're welcome.",
        };

        /// <summary>
        /// Arrival lines for a ride home. Inside Lines, this field hides the Home class of the same
        /// namespace, so any code added to this class that needs that class must write
        /// UterPorter.Home; a bare Home here means this array.
        /// </summary>
        public static readonly string[] Home =
        {
            "Home. Mind your step getting down.", "Here we are. Off. Off! My back is filing a complaint.",
            "Delivered. No tip expected. Some gratitude would be nice.", "There. Home. Next time, you carry me.",
            "Home at last. I can't feel my shoulders.", "You have arrived at your destination. Mind the step.",
            "That's the end of your {name}. Don't forget to rate me.", "Destination reached. I'll take my tip in mead.",
        };

        /// <summary>
        /// Arrival lines for a ride to the gravestone. Only the last entry carries {name}, so the
        /// rest read the same whatever the configured porter name is.
        /// </summary>
        public static readonly string[] Grave =
        {
            "Here's where you died. Try not to make a habit of it.", "Your things are in there somewhere. Good luck.",
            "Smells like defeat round here. Grab your gear.", "There's your stone. I'd not hang about if I were you.",
            "Here lies you, apparently. Off you get.", "Destination: your own tombstone. Bit grim for a five-star trip.",
            "This isn't {name} Eats, but something round here clearly ate you.",
        };

        /// <summary>
        /// Lines for a ride cut short, worded as replies to the rider getting down before arriving.
        /// None of them contains {name}, so they need no substitution at all.
        /// </summary>
        public static readonly string[] OffEarly =
        {
            "Oh, NOW you want to walk.", "Off already? My back thanks you.", "Right, legs work again, do they? Marvellous.",
            "Suit yourself. I wasn't enjoying it anyway.", "Cancelling the ride? There's a fee for that.",
            "Getting out early? I'm still charging the full trip.",
        };

        /// <summary>
        /// Parting lines for when the porter leaves. Two of them contain {name}, written in
        /// lowercase braces like every other placeholder in this class; a new entry should use
        /// exactly that spelling to match the existing ones.
        /// </summary>
        public static readonly string[] Farewell =
        {
            "Right, I'm off.", "Call me when you need hauling again.", "My back's going home now. Alone.",
            "Don't wave. I know you'll miss me.", "I'll call you an {name}. Oh wait, that's me. Bye.",
            "{name} out. Leave me a review.", "Off to my next pickup.", "Next time you need a ride, you know who to call.",
        };
    }
}
