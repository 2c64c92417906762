/*
 * Builds random display names from an adjective, a noun and a number. ClientIdentityManager uses
 * them when the identity has no player name.
 */
using System;

public static class DefaultUsernameGenerator
{   
    private static readonly string[] adjectives = new string[]
    {
        "Crusty", "Greasy", "Sweaty", "Lumpy", "Soggy", "Flaky", "Gassy", "Lazy", "Awkward",
        "Pasty", "Dizzy", "Puffy", "Clumsy", "Wobbly", "Smelly", "Chunky", "Moldy", "Stinky",
        "Funky", "Dumb", "Loopy", "Farty", "Snarky", "Sloppy", "Creepy", "Goofy", "Rusty",
        "Weird", "Derpy", "Sniffy", "Wonky", "Scabby", "Toothy", "Sassy", "Crabby", "Itchy",
        "Drooly", "Yappy", "Ugly", "Grouchy", "Sketchy", "Meaty", "Dopey", "Burpy", "Ragged",
        "Mopey", "Grumpy"
    };

    private static readonly string[] nouns = new string[]
    {
        "Donkey", "Muffin", "Goblin", "Pickle", "Toad", "Sock", "Troll", "Pigeon", "Waffle",
        "Ferret", "Hamster", "Banana", "Taco", "Sausage", "Lobster", "Monkey", "Gremlin",
        "Tuna", "Puffin", "Sloth", "Cat", "Walrus", "Potato", "Cabbage", "Dumpling", "Mongoose",
        "Moose", "Hippo", "Yeti", "Weasel", "Noodle", "Fungus", "Pancake", "Meatball", "Puppy",
        "Crab", "Salami", "Rat", "Penguin", "Blob", "Maggot", "Beetle", "Clown", "Lizard",
        "Cow", "Duck", "Oyster", "Snail"
    };

    /// <summary>
    /// One Random is shared by all calls instead of a new one being created per name.
    /// </summary>
    private static System.Random rng = new System.Random();

    public static string GenerateUsername()
    {
        string adjective = adjectives[rng.Next(adjectives.Length)];
        string noun = nouns[rng.Next(nouns.Length)];
        // Next excludes its upper bound, so the range is 10000 to 99999; for example "Goofy",
        // "Taco" and 50731 give "GoofyTaco_50731".
        int number = rng.Next(10000, 100000); // Always 5 digits
        return $"{adjective}{noun}_{number}";
    }
}
