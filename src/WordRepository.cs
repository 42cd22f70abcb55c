/*
 * Builds the question packs for each round of a game. Raw pack text is loaded from saved files
 * into prePacksData, parsed on first use into Question lists cached in packsData, and then
 * filtered by difficulty, gameplay type and round. GetPack is the entry point: outside tournaments
 * it turns configured difficulties into descriptors and draws random questions; in tournaments it
 * reads questions from the running tournament instead. rememberedWords is shared across GetPack
 * calls so later rounds avoid answers already used, until a fresh pack clears it.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Tools;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Questions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Assets.Scripts.GamePlay.IngameManagement;
 
public class WordRepository {
    /// <summary>
    /// Lazily created by Instance on first access.
    /// </summary>
    private static WordRepository _instance;

    /// <summary>
    /// Parsed questions per descriptor, filled from prePacksData the first time a descriptor is
    /// requested or replaced outright by SynchronisePacks.
    /// </summary>
    private Dictionary<QuestionDescriptor, List<Question>> packsData = new Dictionary<QuestionDescriptor, List<Question>>();

    /// <summary>
    /// Raw pack text per descriptor, as loaded by LoadSavedPack; GetCandidates needs an entry here
    /// for every descriptor it has not parsed yet, or the indexer throws.
    /// </summary>
    private Dictionary<QuestionDescriptor, string> prePacksData = new Dictionary<QuestionDescriptor, string>();

    public static WordRepository Instance {
        get {
            if (_instance == null) {
                _instance = new WordRepository();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Answers handed out since the last fresh GetPack, used by InjectCandidates to avoid repeats
    /// across rounds.
    /// </summary>
    private List<string> rememberedWords = new List<string>();
    /// <summary>
    /// Set by InjectTournamentSpecific to the gameplay type read from the tournament data.
    /// </summary>
    public static GameplayType haxTournamentType;
    
    /// <summary>
    /// SemiFinale and Finale packs are stored under Classic, so they are mapped before building
    /// descriptors; an empty difficulty list yields one default descriptor so there is always
    /// something to look up.
    /// </summary>
    private QuestionDescriptor[] TranslateTypes(Difficulty[] difficulties, GameplayType type) {
        List<QuestionDescriptor> l = new List<QuestionDescriptor>();

        if(type == GameplayType.SemiFinale || type == GameplayType.Finale) {
            type = GameplayType.Classic;
        }

        foreach(Difficulty d in difficulties) {
            l.Add(new QuestionDescriptor() { difficulty = d, type = type });
        }

        if(l.Count == 0) {
            l.Add(new QuestionDescriptor());
        }

        return l.ToArray();
    }

    /// <summary>
    /// Builds a parameter key from mode, type and difficulty, e.g. TV mode, round 0, Normal
    /// difficulty gives "gameStructure_TV_round1_wordsDifficulty_normalMode"; the type part comes
    /// from GameGlobals.currentGameType and is only used in Quick mode. The value, default
    /// "normal", is a comma list; unknown tokens are ignored and the result follows easy, normal,
    /// hard order whatever the listed order.
    /// </summary>
    public Difficulty[] DecideDifficulties(int round, GameplayType gameplayType) {
        string s = "gameStructure_";
        string type = "classic";

        if(GameGlobals.currentGameType == GameplayType.Intruder) {
            type = "intruder";
        } else if(GameGlobals.currentGameType == GameplayType.Picture) {
            type = "picture";
        } else if(GameGlobals.currentGameType == GameplayType.Empty) {
            type = "emptyRing";
        }

        if(GameGlobals.currentGameMode == GameplayMode.TV) {
            s += "TV_round" + (round + 1);
        } else if(GameGlobals.currentGameMode == GameplayMode.Quick) {
            s += "quick_" + type;
        }

        s += "_wordsDifficulty_" + GameGlobals.currentDifficulty.ToString().ToLowerInvariant() + "Mode";

        string param = ParametersManager.Instance.getString(s, "normal");
        var splitted = param.Split(',');
        for (int i = 0; i < splitted.Length; i++)
        {
            splitted[i] = splitted[i].Trim();
        }

        List<Difficulty> d = new List<Difficulty>();

        if(splitted.Contains("easy")) {
            d.Add(Difficulty.Easy);
        }

        if(splitted.Contains("normal")) {
            d.Add(Difficulty.Normal);
        }

        if(splitted.Contains("hard")) {
            d.Add(Difficulty.Hard);
        }

        AddDifficultyModifiers(d);

        // Clamping in AddDifficultyModifiers can map two entries to the same value, so duplicates
        // are dropped here.
        return d.Distinct().ToArray();
    }

    /// <summary>
    /// Only in round 3 each difficulty is shifted by FinalsDifficultyModifier and clamped to 0..3;
    /// e.g. a value of 2 with modifier 2 becomes 4, then 3.
    /// </summary>
    private void AddDifficultyModifiers(List<Difficulty> difficulties) {
        if(RoundsManager.Instance.CurrentRound != 3) {
            return;
        }

        for(int i = 0; i < difficulties.Count; ++i) {
            int a = (int)difficulties[i];

            a += GameGlobals.FinalsDifficultyModifier;

            if(a > 3) {
                a = 3;
            }

            if(a < 0) {
                a = 0;
            }

            difficulties[i] = (Difficulty)a;
        }
    }

    
    /// <summary>
    /// round is zero-based; fresh clears remembered answers so a new game may reuse any word.
    /// </summary>
    public Question[] GetPack(int round, bool fresh) {
        if (fresh)
        {
            rememberedWords.Clear();
        }

        if(GameGlobals.currentGameMode != GameplayMode.Tournament) {
            Difficulty[] d = DecideDifficulties(round, GameGlobals.currentGameType);
            QuestionDescriptor[] questionDescriptors = TranslateTypes(d, GameGlobals.currentGameType);
            return InjectCandidates(questionDescriptors, round, GameGlobals.WordsInRound);
        }
        // The tournament's round 3 (the fourth) draws from the Tournament/Scud pack with a
        // configured word count, default 5; other tournament rounds come from the server-sent
        // tournament questions.
        if (round == 3)
        {
            TournamentManager.Instance.CurrentWordCount = ParametersManager.Instance.getInt("gameStructure_tournament_round4_word_count", 5);
            return InjectCandidates(new[] { new QuestionDescriptor() { difficulty = Difficulty.Scud, type = GameplayType.Tournament } }, 0, TournamentManager.Instance.CurrentWordCount);
        }
        return InjectTournamentSpecific(round);
    }

    /// <summary>
    /// Draws random candidates until count questions are picked, recording each answer in
    /// rememberedWords.
    /// </summary>
    private Question[] InjectCandidates(QuestionDescriptor[] type, int round, int count) {
        List<Question> l = new List<Question>();

        List<Question> candidates = GetCandidates(type, round);
        // Distinct answers not yet remembered, e.g. 10 candidates with 8 distinct answers of which
        // 3 are remembered gives 5.
        int unremembered = candidates.Select(x => x.expectedResult).Distinct().Count(x => !rememberedWords.Contains(x));

        while(l.Count < count) {
            int i = Random.Range(0, candidates.Count);

            // Repeats are refused only while fewer puzzles are picked than there are candidates,
            // and answers remembered from earlier calls only while fewer are picked than there were
            // unremembered answers; past those points they are allowed, so a small pack can still
            // fill the count.
            if((l.Count < candidates.Count && l.Contains(candidates[i])) || (l.Count < unremembered && rememberedWords.Contains(candidates[i].expectedResult))) {
                continue;
            }

            // In a tutorial, puzzles cut into more than three segments are skipped.
            if(GameGlobals.isTutorial && (!GameGlobals.isTutorial || candidates[i].segments.Length > 3)) {
                continue;
            }

            rememberedWords.Add(candidates[i].expectedResult);

            l.Add(candidates[i]);
        }

        return l.ToArray();
    }

    /// <summary>
    /// The first tournament entry names the gameplay type and the remaining entries are question
    /// lines in the same six-field format as saved packs; an unrecognised name leaves the type as
    /// Empty.
    /// </summary>
    private Question[] InjectTournamentSpecific(int round) {

        List<string> l = NetworkManager.Instance.CurrentlyRunningTournament.Questions.Select(x => Utils.HTMLToUtf(x)).ToList();

        string type = l[0].Trim();

        l.RemoveAt(0);

        GameplayType gameplayType = GameplayType.Empty;
        
        if(type == "Empty") {
            gameplayType = GameplayType.Empty;
        } else if(type == "Picture" || type == "Image") {
            gameplayType = GameplayType.Picture;
        } else if(type == "Intruder") {
            gameplayType = GameplayType.Intruder;
        } else {
            Debug.Log("CRAAAAAP - Problem with loading tournament packs");
        }
        
        haxTournamentType = gameplayType;

        // Question rounds are stored one-based, hence round + 1.
        List<Question> questions = ParseSet(l.ToArray(), gameplayType).Where(x => x.round == round + 1).ToList();

        GameGlobals.expectedSecondRoundType = gameplayType;

        questions.Shuffle();

        Debug.Log("Tournament words: " + questions.ToArray().ToStringArray());

        // The tournament word count follows however many questions this round actually has.
        TournamentManager.Instance.CurrentWordCount = questions.Count();

        return questions.ToArray();
    }

    /// <summary>
    /// Parses and caches each requested pack on demand; Quick mode with a non-Classic type takes
    /// every question regardless of round.
    /// </summary>
    private List<Question> GetCandidates(QuestionDescriptor[] type, int round) {
        Debug.Log(type.ToStringArray() + " " + round);

        List<Question> candidates = new List<Question>();

        if(GameGlobals.currentGameMode == GameplayMode.Quick && GameGlobals.currentGameType != GameplayType.Classic) {
            type.Each(x => {
                if(!packsData.ContainsKey(x)) {
                    packsData.Add(x, ParsePacks(prePacksData[x], x.type));
                }

                candidates.AddRange(packsData[x]);
            });

            return candidates;
        }

        type.Each(x => {
            Debug.Log(x);

            Debug.Log("GGG : " + prePacksData.Keys.Count);

            foreach(QuestionDescriptor q in prePacksData.Keys) {
                Debug.Log("GGG : " + q);
            }

            if(!packsData.ContainsKey(x)) {
                packsData.Add(x, ParsePacks(prePacksData[x], x.type));
            }

            // The bonus Scud pack ignores rounds; this return only ends the lambda for this
            // descriptor, so the remaining descriptors are still processed.
            if(x.type == GameplayType.Tournament && x.difficulty == Difficulty.Scud) {
                Debug.Log("Special bonus words: " + packsData[x].Count);

                candidates.AddRange(packsData[x]);
                return;
            }

            candidates.AddRange(packsData[x].Where(y => y.round == round + 1));
        });

        return candidates;
    }

    /// <summary>
    /// Each newline-separated line is one question.
    /// </summary>
    private List<Question> ParsePacks(string packs, GameplayType gameplayType) {
        string[] rawQuestions = packs.Split(new[] { '\n' });

        return ParseSet(rawQuestions, gameplayType);
    }

    /// <summary>
    /// Lines without exactly six ';'-separated fields, such as blank lines, are skipped; round and
    /// time must parse or an exception is thrown, and the time uses invariant culture so '.' is the
    /// decimal mark.
    /// </summary>
    private List<Question> ParseSet(string[] rawQuestions, GameplayType gameplayType) {
        var new_candidates = new List<Question>();

        foreach(string s in rawQuestions) {
            var split = s.Split(';');

            if(split.Length != 6) {
                continue;
            }

            Question q = new Question() {
                id = split[0],
                round = int.Parse(split[1]),
                segments = WordCutter.Cut(split[2], gameplayType),
                averageTime = float.Parse(split[3].Trim(), System.Globalization.CultureInfo.InvariantCulture),
                category = split[4],
                hint = split[5],
                expectedResult = ExtractAndClearSegment(split[2], gameplayType),
                gameplayType = gameplayType,
            };

            new_candidates.Add(q);
        }

        return new_candidates;
    }

    /// <summary>
    /// Joins the '|'-separated segments into the answer: a leading "!...!" prefix is dropped,
    /// trailing '#' removed, and '?' segments lose their '?' or, in Intruder, are left out. E.g.
    /// "ab|?cd#|ef" gives "abcdef", or "abef" for Intruder.
    /// </summary>
    private string ExtractAndClearSegment(string segments, GameplayType gameplayType) {
        if (segments.StartsWith("!"))
        {
               segments = segments.Substring(segments.LastIndexOf("!") +1);
        }
        string[] splitted = segments.Split(new[] { '|' });

        string final = string.Empty;

        foreach(string s in splitted) {
            if(s.StartsWith("?")) {
                if(gameplayType == GameplayType.Intruder) {
                    continue;
                }

                final += s.TrimStart(new[] { '?' }).TrimEnd(new[] { '#' });
                continue;
            }

            final += s.TrimEnd(new[] { '#' });
        }

        return final;
    }

    /// <summary>
    /// Without overrideIfExist the first loaded text is kept. Replacing text here does not touch
    /// packsData, so a descriptor already parsed keeps its old questions.
    /// </summary>
    private void AddPack(QuestionDescriptor descriptor, string content, bool overrideIfExist = false) {
        if(!prePacksData.ContainsKey(descriptor)) {
            prePacksData.Add(descriptor, content);
        } else if(overrideIfExist) {
            prePacksData[descriptor] = content;
        }
    }

    /// <summary>
    /// Replaces the parsed cache directly, bypassing prePacksData.
    /// </summary>
    public void SynchronisePacks(QuestionDescriptor descriptor, string value) {
        packsData[descriptor] = ParsePacks(value, descriptor.type);
    }

    public void LoadSavedPack(GameplayType type, Difficulty difficulty, bool isTournament = false) {
        if(type == GameplayType.Finale || type == GameplayType.SemiFinale) {
            type = GameplayType.Classic;
        }

        // E.g. Picture with Hard gives "Picture_Hard" plus the question extension.
        string file = type.ToString() + "_" + difficulty + GameGlobals.questionExtension;

        string path;

        if(isTournament) {
            path = GameGlobals.TournamentSavePath + "/" + file;
        } else {
            path = GameGlobals.NormalSavePath + "/" + file;
        }

        QuestionDescriptor descriptor = new QuestionDescriptor() { 
            type = type, 
            difficulty = difficulty 
        };

        // File.ReadAllText throws if the file does not exist; later loads overwrite earlier raw
        // text for the same descriptor.
        AddPack(descriptor, File.ReadAllText(path), true);
    }
}
