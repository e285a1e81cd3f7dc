/*
 * Builds and serves a table of French verb conjugation models keyed by integer ID. Each buildNConj
 * method writes one model as a block of labelled lines of uppercase forms and passes it, with the
 * lowercase base verb, to BuildAllConj. BuildAllConj splits each line into words and finds how
 * many leading letters every form shares with the base verb, comparing both after
 * TextTool.RemoveAccentuation. It cuts that prefix off each form and packs the remaining endings
 * into a VerbConjugation. BuildConjugations runs every builder at once; the dictionary is created
 * by Init, or lazily by the first lookup, under SyncLock, and getConjugation, conjugate and
 * getBaseWord then read models by ID.
 */
namespace Definitions
{
    using System;
    using System.Collections.Generic;
    using Tools;

    /// <summary>
    /// Every member is static, so the class only holds the shared conjugation dictionary and the
    /// parsing code that fills it; there is no per-instance state.
    /// </summary>
    public class VerbConjugations
    {
        /// <summary>
        /// Rebuilds every model and replaces the dictionary reference while holding SyncLock, so
        /// two threads never run the 114 builders at the same time. Calling it again later creates
        /// fresh VerbConjugation objects; a caller that already took the old dictionary from
        /// GetInitConjugations keeps that old instance.
        /// </summary>
        public static void Init()
        {
            lock (SyncLock)
            {
                // BuildConjugations finishes before the assignment, so the field keeps its
                // previous value (null on the first call) until the whole dictionary exists; if a
                // builder throws, the field is never written.
                conjugations = BuildConjugations();
            }
        }

        /// <summary>
        /// Guards both the null check in GetInitConjugations and the rebuild in Init. It is
        /// private, so no code outside this class can take the same lock.
        /// </summary>
        private static readonly object SyncLock = new object();

        /// <summary>
        /// Null until Init or the first lookup runs; afterwards maps each ID listed in
        /// BuildConjugations to its parsed model. Every read of this field happens in
        /// GetInitConjugations.
        /// </summary>
        private static Dictionary<int, VerbConjugation> conjugations;

        /// <summary>
        /// Lazy accessor behind every lookup. The null test runs under SyncLock, so only the first
        /// caller builds the table. Init takes the same lock again from inside, which works because
        /// a C# lock is re-entrant for the thread that already holds it.
        /// </summary>
        private static Dictionary<int, VerbConjugation> GetInitConjugations()
        {
            lock (SyncLock)
            {
                if (conjugations == null)
                {
                    Init();
                }
            }
            // The field is read after the lock is released; if another thread calls Init in
            // between, this caller receives the newer dictionary.
            return conjugations;
        }

        /// <summary>
        /// Runs all 114 builders eagerly and stores each model under its numeric ID. The IDs are
        /// not contiguous: 3 to 9, 26, 32 to 34, 105 and 142, among others, have no entry. A
        /// collection initializer adds each pair with Dictionary.Add, so a repeated key would throw
        /// ArgumentException during the build, before the field is assigned.
        /// </summary>
        private static Dictionary<int, VerbConjugation> BuildConjugations()
        {
            // The number in each builder's method name is the only link to its key. Adding a model
            // means adding both a builder and a line here.
            return new Dictionary<int, VerbConjugation>
            {
                { 1, build1Conj() },
                { 2, build2Conj() },
                { 10, build10Conj() },
                { 11, build11Conj() },
                { 12, build12Conj() },
                { 13, build13Conj() },
                { 14, build14Conj() },
                { 15, build15Conj() },
                { 16, build16Conj() },
                { 17, build17Conj() },
                { 18, build18Conj() },
                { 19, build19Conj() },
                { 20, build20Conj() },
                { 21, build21Conj() },
                { 22, build22Conj() },
                { 23, build23Conj() },
                { 24, build24Conj() },
                { 25, build25Conj() },
                { 27, build27Conj() },
                { 28, build28Conj() },
                { 29, build29Conj() },
                { 30, build30Conj() },
                { 31, build31Conj() },
                { 35, build35Conj() },
                { 36, build36Conj() },
                { 37, build37Conj() },
                { 40, build40Conj() },
                { 41, build41Conj() },
                { 42, build42Conj() },
                { 43, build43Conj() },
                { 44, build44Conj() },
                { 45, build45Conj() },
                { 46, build46Conj() },
                { 47, build47Conj() },
                { 48, build48Conj() },
                { 49, build49Conj() },
                { 50, build50Conj() },
                { 51, build51Conj() },
                { 52, build52Conj() },
                { 53, build53Conj() },
                { 54, build54Conj() },
                { 60, build60Conj() },
                { 61, build61Conj() },
                { 62, build62Conj() },
                { 63, build63Conj() },
                { 64, build64Conj() },
                { 70, build70Conj() },
                { 71, build71Conj() },
                { 72, build72Conj() },
                { 73, build73Conj() },
                { 74, build74Conj() },
                { 75, build75Conj() },
                { 76, build76Conj() },
                { 77, build77Conj() },
                { 78, build78Conj() },
                { 79, build79Conj() },
                { 80, build80Conj() },
                { 81, build81Conj() },
                { 82, build82Conj() },
                { 83, build83Conj() },
                { 84, build84Conj() },
                { 85, build85Conj() },
                { 86, build86Conj() },
                { 90, build90Conj() },
                { 91, build91Conj() },
                { 92, build92Conj() },
                { 93, build93Conj() },
                { 94, build94Conj() },
                { 95, build95Conj() },
                { 96, build96Conj() },
                { 97, build97Conj() },
                { 98, build98Conj() },
                { 100, build100Conj() },
                { 101, build101Conj() },
                { 102, build102Conj() },
                { 103, build103Conj() },
                { 104, build104Conj() },
                { 106, build106Conj() },
                { 107, build107Conj() },
                { 108, build108Conj() },
                { 109, build109Conj() },
                { 110, build110Conj() },
                { 111, build111Conj() },
                { 112, build112Conj() },
                { 113, build113Conj() },
                { 120, build120Conj() },
                { 121, build121Conj() },
                { 122, build122Conj() },
                { 123, build123Conj() },
                { 124, build124Conj() },
                { 125, build125Conj() },
                { 126, build126Conj() },
                { 127, build127Conj() },
                { 128, build128Conj() },
                { 129, build129Conj() },
                { 130, build130Conj() },
                { 131, build131Conj() },
                { 132, build132Conj() },
                { 133, build133Conj() },
                { 134, build134Conj() },
                { 135, build135Conj() },
                { 136, build136Conj() },
                { 137, build137Conj() },
                { 138, build138Conj() },
                { 139, build139Conj() },
                { 140, build140Conj() },
                { 141, build141Conj() },
                { 143, build143Conj() },
                { 144, build144Conj() },
                { 145, build145Conj() },
                { 146, build146Conj() },
                { 210, build210Conj() },
                { 215, build215Conj() },
                { 225, build225Conj() },
            };
        }

        /// <summary>
        /// Returns the model for an ID through the lazy accessor. The dictionary indexer throws
        /// KeyNotFoundException for an ID that is not a key, such as 3 or 142, rather than
        /// returning null.
        /// </summary>
        public static VerbConjugation getConjugation(int conjugationID)
        {
            return GetInitConjugations()[conjugationID];
        }

        /// <summary>
        /// ÊTRE and SUIS differ at their first letter, so getFixedWordLength returns 0 and every
        /// form is stored whole. The five-word imparfait, passé simple, subjonctif présent and
        /// conditionnel lines each become six entries, because BuildAllConj duplicates their first
        /// word.
        /// </summary>
        private static VerbConjugation build1Conj()
        {
            // Block format used by every builder: a label, a space-colon-space separator, then
            // space-separated forms, with each line ending in a newline. Labels must appear in the
            // order BuildAllConj checks them. The last line needs its newline too, because each
            // section ends at the first newline of the remaining text.
            string rawConj =
                    "Infinitif : ÊTRE\n" +
                    "Indicatif présent : SUIS ES EST SOMMES ÊTES SONT\n" +
                    "Indicatif imparfait : ÉTAIS ÉTAIT ÉTIONS ÉTIEZ ÉTAIENT\n" +
                    "Indicatif futur simple : SERAI SERAS SERA SERONS SEREZ SERONT\n" +
                    "Indicatif passé simple : FUS FUT FÛMES FÛTES FURENT\n" +
                    "Subjonctif présent : SOIS SOIT SOYONS SOYEZ SOIENT\n" +
                    "Subjonctif imparfait : FUSSE FUSSES FÛT FUSSIONS FUSSIEZ FUSSENT\n" +
                    "Conditionnel présent : SERAIS SERAIT SERIONS SERIEZ SERAIENT\n" +
                    "Impératif : SUIS SOYONS SOYEZ\n" +
                    "Participe présent : ÉTANT\n" +
                    "Participe passé : ÉTÉ\n";

            // The base word is passed in lowercase; BuildAllConj upper-cases it before comparing
            // it with the table.
            return BuildAllConj("être", rawConj);
        }

        /// <summary>
        /// AI already cuts the shared prefix with AVOIR to one letter and EUS cuts it to zero, so
        /// all forms are kept whole. The present and subjunctive present have six words each, which
        /// BuildAllConj copies one per slot, without the duplication that five-word lines get.
        /// </summary>
        private static VerbConjugation build2Conj()
        {
            string rawConj =
                    "Infinitif : AVOIR\n" +
                    "Indicatif présent : AI AS A AVONS AVEZ ONT\n" +
                    "Indicatif imparfait : AVAIS AVAIT AVIONS AVIEZ AVAIENT\n" +
                    "Indicatif futur simple : AURAI AURAS AURA AURONS AUREZ AURONT\n" +
                    "Indicatif passé simple : EUS EUT EÛMES EÛTES EURENT\n" +
                    "Subjonctif présent : AIE AIES AIT AYONS AYEZ AIENT\n" +
                    "Subjonctif imparfait : EUSSE EUSSES EÛT EUSSIONS EUSSIEZ EUSSENT\n" +
                    "Conditionnel présent : AURAIS AURAIT AURIONS AURIEZ AURAIENT\n" +
                    "Impératif : AIE AYONS AYEZ\n" +
                    "Participe présent : AYANT\n" +
                    "Participe passé : EU EUS EUE EUES\n";

            return BuildAllConj("avoir", rawConj);
        }

        /// <summary>
        /// Worked case for the stem rule. AIMER against AIME keeps 4 letters, and AIMONS differs at
        /// index 3, leaving 3, so AIM is the stem. The present line AIME AIMES AIMONS AIMEZ AIMENT
        /// then becomes E, E, ES, ONS, EZ, ENT: five words give six entries with the first
        /// repeated.
        /// </summary>
        private static VerbConjugation build10Conj()
        {
            string rawConj =
                    "Infinitif : AIMER\n" +
                    "Indicatif présent : AIME AIMES AIMONS AIMEZ AIMENT\n" +
                    "Indicatif imparfait : AIMAIS AIMAIT AIMIONS AIMIEZ AIMAIENT\n" +
                    "Indicatif futur simple : AIMERAI AIMERAS AIMERA AIMERONS AIMEREZ AIMERONT\n" +
                    "Indicatif passé simple : AIMAI AIMAS AIMA AIMÂMES AIMÂTES AIMÈRENT\n" +
                    "Subjonctif présent : AIME AIMES AIMIONS AIMIEZ AIMENT\n" +
                    "Subjonctif imparfait : AIMASSE AIMASSES AIMÂT AIMASSIONS AIMASSIEZ AIMASSENT\n" +
                    "Conditionnel présent : AIMERAIS AIMERAIT AIMERIONS AIMERIEZ AIMERAIENT\n" +
                    "Impératif : AIME AIMONS AIMEZ\n" +
                    "Participe présent : AIMANT\n" +
                    "Participe passé : AIMÉ AIMÉS AIMÉE AIMÉES\n";

            return BuildAllConj("aimer", rawConj);
        }

        /// <summary>
        /// SEMONS differs from SEMER at the fourth letter, so the stem is at most SEM. Whether SÈME
        /// and SÈMERAI keep it at three depends on what TextTool.RemoveAccentuation makes of È,
        /// since both sides are compared only after that helper.
        /// </summary>
        private static VerbConjugation build11Conj()
        {
            string rawConj =
                    "Infinitif : SEMER\n" +
                    "Indicatif présent : SÈME SÈMES SEMONS SEMEZ SÈMENT\n" +
                    "Indicatif imparfait : SEMAIS SEMAIT SEMIONS SEMIEZ SEMAIENT\n" +
                    "Indicatif futur simple : SÈMERAI SÈMERAS SÈMERA SÈMERONS SÈMEREZ SÈMERONT\n" +
                    "Indicatif passé simple : SEMAI SEMAS SEMA SEMÂMES SEMÂTES SEMÈRENT\n" +
                    "Subjonctif présent : SÈME SÈMES SEMIONS SEMIEZ SÈMENT\n" +
                    "Subjonctif imparfait : SEMASSE SEMASSES SEMÂT SEMASSIONS SEMASSIEZ SEMASSENT\n" +
                    "Conditionnel présent : SÈMERAIS SÈMERAIT SÈMERIONS SÈMERIEZ SÈMERAIENT\n" +
                    "Impératif : SÈME SEMONS SEMEZ\n" +
                    "Participe présent : SEMANT\n" +
                    "Participe passé : SEMÉ SEMÉS SEMÉE SEMÉES\n";

            return BuildAllConj("semer", rawConj);
        }

        /// <summary>
        /// The futur and conditionnel lines each hold two spellings, CÉDER… and CÈDER…. The twelve
        /// future words are copied in order; the ten conditional words become twelve entries, with
        /// the first word of each group of five doubled. CÉDONS caps the stem at three letters.
        /// </summary>
        private static VerbConjugation build12Conj()
        {
            string rawConj =
                    "Infinitif : CÉDER\n" +
                    "Indicatif présent : CÈDE CÈDES CÉDONS CÉDEZ CÈDENT\n" +
                    "Indicatif imparfait : CÉDAIS CÉDAIT CÉDIONS CÉDIEZ CÉDAIENT\n" +
                    "Indicatif futur simple : CÉDERAI CÉDERAS CÉDERA CÉDERONS CÉDEREZ CÉDERONT CÈDERAI CÈDERAS CÈDERA CÈDERONS CÈDEREZ CÈDERONT\n" +
                    "Indicatif passé simple : CÉDAI CÉDAS CÉDA CÉDÂMES CÉDÂTES CÉDÈRENT\n" +
                    "Subjonctif présent : CÈDE CÈDES CÉDIONS CÉDIEZ CÈDENT\n" +
                    "Subjonctif imparfait : CÉDASSE CÉDASSES CÉDÂT CÉDASSIONS CÉDASSIEZ CÉDASSENT\n" +
                    "Conditionnel présent : CÉDERAIS CÉDERAIT CÉDERIONS CÉDERIEZ CÉDERAIENT CÈDERAIS CÈDERAIT CÈDERIONS CÈDERIEZ CÈDERAIENT\n" +
                    "Impératif : CÈDE CÉDONS CÉDEZ\n" +
                    "Participe présent : CÉDANT\n" +
                    "Participe passé : CÉDÉ CÉDÉS CÉDÉE CÉDÉES\n";

            return BuildAllConj("céder", rawConj);
        }

        /// <summary>
        /// PLACIONS leaves the shared prefix at four letters (PLAC). The Ç forms, such as PLAÇONS,
        /// keep it there only if TextTool.RemoveAccentuation turns Ç into C; otherwise the stem
        /// shrinks to PLA.
        /// </summary>
        private static VerbConjugation build13Conj()
        {
            string rawConj =
                    "Infinitif : PLACER\n" +
                    "Indicatif présent : PLACE PLACES PLAÇONS PLACEZ PLACENT\n" +
                    "Indicatif imparfait : PLAÇAIS PLAÇAIT PLACIONS PLACIEZ PLAÇAIENT\n" +
                    "Indicatif futur simple : PLACERAI PLACERAS PLACERA PLACERONS PLACEREZ PLACERONT\n" +
                    "Indicatif passé simple : PLAÇAI PLAÇAS PLAÇA PLAÇÂMES PLAÇÂTES PLACÈRENT\n" +
                    "Subjonctif présent : PLACE PLACES PLACIONS PLACIEZ PLACENT\n" +
                    "Subjonctif imparfait : PLAÇASSE PLAÇASSES PLAÇÂT PLAÇASSIONS PLAÇASSIEZ PLAÇASSENT\n" +
                    "Conditionnel présent : PLACERAIS PLACERAIT PLACERIONS PLACERIEZ PLACERAIENT\n" +
                    "Impératif : PLACE PLAÇONS PLACEZ\n" +
                    "Participe présent : PLAÇANT\n" +
                    "Participe passé : PLACÉ PLACÉS PLACÉE PLACÉES\n";
            return BuildAllConj("placer", rawConj);
        }

        /// <summary>
        /// As with céder, two spellings fill a twelve-word future and a ten-word conditional.
        /// RAPIÉCIONS caps the stem at six letters. RAPIÈCE (È at the fifth letter) and RAPIÉÇONS
        /// (Ç at the sixth) lower it further unless TextTool.RemoveAccentuation maps those letters
        /// to the base word's.
        /// </summary>
        private static VerbConjugation build14Conj()
        {
            string rawConj =
                    "Infinitif : RAPIÉCER\n" +
                    "Indicatif présent : RAPIÈCE RAPIÈCES RAPIÉÇONS RAPIÉCEZ RAPIÈCENT\n" +
                    "Indicatif imparfait : RAPIÉÇAIS RAPIÉÇAIT RAPIÉCIONS RAPIÉCIEZ RAPIÉÇAIENT\n" +
                    "Indicatif futur simple : RAPIÉCERAI RAPIÉCERAS RAPIÉCERA RAPIÉCERONS RAPIÉCEREZ RAPIÉCERONT RAPIÈCERAI RAPIÈCERAS RAPIÈCERA RAPIÈCERONS RAPIÈCEREZ RAPIÈCERONT\n" +
                    "Indicatif passé simple : RAPIÉÇAI RAPIÉÇAS RAPIÉÇA RAPIÉÇÂMES RAPIÉÇÂTES RAPIÉCÈRENT\n" +
                    "Subjonctif présent : RAPIÈCE RAPIÈCES RAPIÉCIONS RAPIÉCIEZ RAPIÈCENT\n" +
                    "Subjonctif imparfait : RAPIÉÇASSE RAPIÉÇASSES RAPIÉÇÂT RAPIÉÇASSIONS RAPIÉÇASSIEZ RAPIÉÇASSENT\n" +
                    "Conditionnel présent : RAPIÉCERAIS RAPIÉCERAIT RAPIÉCERIONS RAPIÉCERIEZ RAPIÉCERAIENT RAPIÈCERAIS RAPIÈCERAIT RAPIÈCERIONS RAPIÈCERIEZ RAPIÈCERAIENT\n" +
                    "Impératif : RAPIÈCE RAPIÉÇONS RAPIÉCEZ\n" +
                    "Participe présent : RAPIÉÇANT\n" +
                    "Participe passé : RAPIÉCÉ RAPIÉCÉS RAPIÉCÉE RAPIÉCÉES\n";
            return BuildAllConj("rapiécer", rawConj);
        }

        /// <summary>
        /// NIONS differs from NIER at the third letter, so the stem is NI, and the imperfect forms
        /// NIIONS and NIIEZ are stored as IONS and IEZ. NIÂMES is never compared past its second
        /// letter, so its accent does not matter here.
        /// </summary>
        private static VerbConjugation build15Conj()
        {
            string rawConj =
                    "Infinitif : NIER\n" +
                    "Indicatif présent : NIE NIES NIONS NIEZ NIENT\n" +
                    "Indicatif imparfait : NIAIS NIAIT NIIONS NIIEZ NIAIENT\n" +
                    "Indicatif futur simple : NIERAI NIERAS NIERA NIERONS NIEREZ NIERONT\n" +
                    "Indicatif passé simple : NIAI NIAS NIA NIÂMES NIÂTES NIÈRENT\n" +
                    "Subjonctif présent : NIE NIES NIIONS NIIEZ NIENT\n" +
                    "Subjonctif imparfait : NIASSE NIASSES NIÂT NIASSIONS NIASSIEZ NIASSENT\n" +
                    "Conditionnel présent : NIERAIS NIERAIT NIERIONS NIERIEZ NIERAIENT\n" +
                    "Impératif : NIE NIONS NIEZ\n" +
                    "Participe présent : NIANT\n" +
                    "Participe passé : NIÉ NIÉS NIÉE NIÉES\n";

            return BuildAllConj("nier", rawConj);
        }

        /// <summary>
        /// Every form starts with CRÉ, and CRÉONS differs from CRÉER right after it, so the stem is
        /// three letters and the participle CRÉÉ keeps É as its ending. The stem's own É is the
        /// same character in the base word and in every form.
        /// </summary>
        private static VerbConjugation build16Conj()
        {
            string rawConj =
                    "Infinitif : CRÉER\n" +
                    "Indicatif présent : CRÉE CRÉES CRÉONS CRÉEZ CRÉENT\n" +
                    "Indicatif imparfait : CRÉAIS CRÉAIT CRÉIONS CRÉIEZ CRÉAIENT\n" +
                    "Indicatif futur simple : CRÉERAI CRÉERAS CRÉERA CRÉERONS CRÉEREZ CRÉERONT\n" +
                    "Indicatif passé simple : CRÉAI CRÉAS CRÉA CRÉÂMES CRÉÂTES CRÉÈRENT\n" +
                    "Subjonctif présent : CRÉE CRÉES CRÉIONS CRÉIEZ CRÉENT\n" +
                    "Subjonctif imparfait : CRÉASSE CRÉASSES CRÉÂT CRÉASSIONS CRÉASSIEZ CRÉASSENT\n" +
                    "Conditionnel présent : CRÉERAIS CRÉERAIT CRÉERIONS CRÉERIEZ CRÉERAIENT\n" +
                    "Impératif : CRÉE CRÉONS CRÉEZ\n" +
                    "Participe présent : CRÉANT\n" +
                    "Participe passé : CRÉÉ CRÉÉS CRÉÉE CRÉÉES\n";

            return BuildAllConj("créer", rawConj);
        }

        /// <summary>
        /// NAGIONS stops the shared prefix at NAG, so forms that keep the E, such as NAGEONS and
        /// NAGEAIS, carry it in their ending (EONS, EAIS).
        /// </summary>
        private static VerbConjugation build17Conj()
        {
            string rawConj =
                    "Infinitif : NAGER\n" +
                    "Indicatif présent : NAGE NAGES NAGEONS NAGEZ NAGENT\n" +
                    "Indicatif imparfait : NAGEAIS NAGEAIT NAGIONS NAGIEZ NAGEAIENT\n" +
                    "Indicatif futur simple : NAGERAI NAGERAS NAGERA NAGERONS NAGEREZ NAGERONT\n" +
                    "Indicatif passé simple : NAGEAI NAGEAS NAGEA NAGEÂMES NAGEÂTES NAGÈRENT\n" +
                    "Subjonctif présent : NAGE NAGES NAGIONS NAGIEZ NAGENT\n" +
                    "Subjonctif imparfait : NAGEASSE NAGEASSES NAGEÂT NAGEASSIONS NAGEASSIEZ NAGEASSENT\n" +
                    "Conditionnel présent : NAGERAIS NAGERAIT NAGERIONS NAGERIEZ NAGERAIENT\n" +
                    "Impératif : NAGE NAGEONS NAGEZ\n" +
                    "Participe présent : NAGEANT\n" +
                    "Participe passé : NAGÉ NAGÉS NAGÉE NAGÉES\n";

            return BuildAllConj("nager", rawConj);
        }

        /// <summary>
        /// PIÉGIONS caps the stem at PIÉG. PIÈGE differs from PIÉGER at the third letter, so the
        /// stem stays at four only if TextTool.RemoveAccentuation treats È and É alike. The future
        /// has twelve words and the conditional ten, as with céder.
        /// </summary>
        private static VerbConjugation build18Conj()
        {
            string rawConj =
                    "Infinitif : PIÉGER\n" +
                    "Indicatif présent : PIÈGE PIÈGES PIÉGEONS PIÉGEZ PIÈGENT\n" +
                    "Indicatif imparfait : PIÉGEAIS PIÉGEAIT PIÉGIONS PIÉGIEZ PIÉGEAIENT\n" +
                    "Indicatif futur simple : PIÉGERAI PIÉGERAS PIÉGERA PIÉGERONS PIÉGEREZ PIÉGERONT PIÈGERAI PIÈGERAS PIÈGERA PIÈGERONS PIÈGEREZ PIÈGERONT\n" +
                    "Indicatif passé simple : PIÉGEAI PIÉGEAS PIÉGEA PIÉGEÂMES PIÉGEÂTES PIÉGÈRENT\n" +
                    "Subjonctif présent : PIÈGE PIÈGES PIÉGIONS PIÉGIEZ PIÈGENT\n" +
                    "Subjonctif imparfait : PIÉGEASSE PIÉGEASSES PIÉGEÂT PIÉGEASSIONS PIÉGEASSIEZ PIÉGEASSENT\n" +
                    "Conditionnel présent : PIÉGERAIS PIÉGERAIT PIÉGERIONS PIÉGERIEZ PIÉGERAIENT PIÈGERAIS PIÈGERAIT PIÈGERIONS PIÈGERIEZ PIÈGERAIENT\n" +
                    "Impératif : PIÈGE PIÉGEONS PIÉGEZ\n" +
                    "Participe présent : PIÉGEANT\n" +
                    "Participe passé : PIÉGÉ PIÉGÉS PIÉGÉE PIÉGÉES\n";

            return BuildAllConj("piéger", rawConj);
        }

        /// <summary>
        /// DÉPECIONS caps the stem at five letters. DÉPÈCE (which differs at the fourth letter) and
        /// DÉPEÇONS (at the fifth) can lower it, depending on TextTool.RemoveAccentuation.
        /// </summary>
        private static VerbConjugation build19Conj()
        {
            string rawConj =
                    "Infinitif : DÉPECER\n" +
                    "Indicatif présent : DÉPÈCE DÉPÈCES DÉPEÇONS DÉPECEZ DÉPÈCENT\n" +
                    "Indicatif imparfait : DÉPEÇAIS DÉPEÇAIT DÉPECIONS DÉPECIEZ DÉPEÇAIENT\n" +
                    "Indicatif futur simple : DÉPÈCERAI DÉPÈCERAS DÉPÈCERA DÉPÈCERONS DÉPÈCEREZ DÉPÈCERONT\n" +
                    "Indicatif passé simple : DÉPEÇAI DÉPEÇAS DÉPEÇA DÉPEÇÂMES DÉPEÇÂTES DÉPECÈRENT\n" +
                    "Subjonctif présent : DÉPÈCE DÉPÈCES DÉPECIONS DÉPECIEZ DÉPÈCENT\n" +
                    "Subjonctif imparfait : DÉPEÇASSE DÉPEÇASSES DÉPEÇÂT DÉPEÇASSIONS DÉPEÇASSIEZ DÉPEÇASSENT\n" +
                    "Conditionnel présent : DÉPÈCERAIS DÉPÈCERAIT DÉPÈCERIONS DÉPÈCERIEZ DÉPÈCERAIENT\n" +
                    "Impératif : DÉPÈCE DÉPEÇONS DÉPECEZ\n" +
                    "Participe présent : DÉPEÇANT\n" +
                    "Participe passé : DÉPECÉ DÉPECÉS DÉPECÉE DÉPECÉES\n";

            return BuildAllConj("dépecer", rawConj);
        }

        /// <summary>
        /// JETTE and JETONS both leave JET as the shared prefix, so the doubled-T forms keep the
        /// extra T in their ending: JETTE becomes TE and JETTERAI becomes TERAI.
        /// </summary>
        private static VerbConjugation build20Conj()
        {
            string rawConj =
                    "Infinitif : JETER\n" +
                    "Indicatif présent : JETTE JETTES JETONS JETEZ JETTENT\n" +
                    "Indicatif imparfait : JETAIS JETAIT JETIONS JETIEZ JETAIENT\n" +
                    "Indicatif futur simple : JETTERAI JETTERAS JETTERA JETTERONS JETTEREZ JETTERONT\n" +
                    "Indicatif passé simple : JETAI JETAS JETA JETÂMES JETÂTES JETÈRENT\n" +
                    "Subjonctif présent : JETTE JETTES JETIONS JETIEZ JETTENT\n" +
                    "Subjonctif imparfait : JETASSE JETASSES JETÂT JETASSIONS JETASSIEZ JETASSENT\n" +
                    "Conditionnel présent : JETTERAIS JETTERAIT JETTERIONS JETTERIEZ JETTERAIENT\n" +
                    "Impératif : JETTE JETONS JETEZ\n" +
                    "Participe présent : JETANT\n" +
                    "Participe passé : JETÉ JETÉS JETÉE JETÉES\n";

            return BuildAllConj("jeter", rawConj);
        }

        /// <summary>
        /// ACHETONS leaves the prefix at ACHET (five letters). ACHÈTE differs at the fourth letter,
        /// so the five-letter stem survives only if TextTool.RemoveAccentuation turns È into E;
        /// otherwise it drops to ACH.
        /// </summary>
        private static VerbConjugation build21Conj()
        {
            string rawConj =
                    "Infinitif : ACHETER\n" +
                    "Indicatif présent : ACHÈTE ACHÈTES ACHETONS ACHETEZ ACHÈTENT\n" +
                    "Indicatif imparfait : ACHETAIS ACHETAIT ACHETIONS ACHETIEZ ACHETAIENT\n" +
                    "Indicatif futur simple : ACHÈTERAI ACHÈTERAS ACHÈTERA ACHÈTERONS ACHÈTEREZ ACHÈTERONT\n" +
                    "Indicatif passé simple : ACHETAI ACHETAS ACHETA ACHETÂMES ACHETÂTES ACHETÈRENT\n" +
                    "Subjonctif présent : ACHÈTE ACHÈTES ACHETIONS ACHETIEZ ACHÈTENT\n" +
                    "Subjonctif imparfait : ACHETASSE ACHETASSES ACHETÂT ACHETASSIONS ACHETASSIEZ ACHETASSENT\n" +
                    "Conditionnel présent : ACHÈTERAIS ACHÈTERAIT ACHÈTERIONS ACHÈTERIEZ ACHÈTERAIENT\n" +
                    "Impératif : ACHÈTE ACHETONS ACHETEZ\n" +
                    "Participe présent : ACHETANT\n" +
                    "Participe passé : ACHETÉ ACHETÉS ACHETÉE ACHETÉES\n";

            return BuildAllConj("acheter", rawConj);
        }

        /// <summary>
        /// APPELLE and APPELONS both stop after APPEL, so the doubled L appears only in the
        /// endings, for example LE, LERAI and ONS.
        /// </summary>
        private static VerbConjugation build22Conj()
        {
            string rawConj =
                    "Infinitif : APPELER\n" +
                    "Indicatif présent : APPELLE APPELLES APPELONS APPELEZ APPELLENT\n" +
                    "Indicatif imparfait : APPELAIS APPELAIT APPELIONS APPELIEZ APPELAIENT\n" +
                    "Indicatif futur simple : APPELLERAI APPELLERAS APPELLERA APPELLERONS APPELLEREZ APPELLERONT\n" +
                    "Indicatif passé simple : APPELAI APPELAS APPELA APPELÂMES APPELÂTES APPELÈRENT\n" +
                    "Subjonctif présent : APPELLE APPELLES APPELIONS APPELIEZ APPELLENT\n" +
                    "Subjonctif imparfait : APPELASSE APPELASSES APPELÂT APPELASSIONS APPELASSIEZ APPELASSENT\n" +
                    "Conditionnel présent : APPELLERAIS APPELLERAIT APPELLERIONS APPELLERIEZ APPELLERAIENT\n" +
                    "Impératif : APPELLE APPELONS APPELEZ\n" +
                    "Participe présent : APPELANT\n" +
                    "Participe passé : APPELÉ APPELÉS APPELÉE APPELÉES\n";

            return BuildAllConj("appeler", rawConj);
        }

        /// <summary>
        /// PELIONS caps the stem at PEL. PÈLE differs from PELER at its second letter, so the final
        /// length depends on TextTool.RemoveAccentuation.
        /// </summary>
        private static VerbConjugation build23Conj()
        {
            string rawConj =
                    "Infinitif : PELER\n" +
                    "Indicatif présent : PÈLE PÈLES PELONS PELEZ PÈLENT\n" +
                    "Indicatif imparfait : PELAIS PELAIT PELIONS PELIEZ PELAIENT\n" +
                    "Indicatif futur simple : PÈLERAI PÈLERAS PÈLERA PÈLERONS PÈLEREZ PÈLERONT\n" +
                    "Indicatif passé simple : PELAI PELAS PELA PELÂMES PELÂTES PELÈRENT\n" +
                    "Subjonctif présent : PÈLE PÈLES PELIONS PELIEZ PÈLENT\n" +
                    "Subjonctif imparfait : PELASSE PELASSES PELÂT PELASSIONS PELASSIEZ PELASSENT\n" +
                    "Conditionnel présent : PÈLERAIS PÈLERAIT PÈLERIONS PÈLERIEZ PÈLERAIENT\n" +
                    "Impératif : PÈLE PELONS PELEZ\n" +
                    "Participe présent : PELANT\n" +
                    "Participe passé : PELÉ PELÉS PELÉE PELÉES\n";

            return BuildAllConj("peler", rawConj);
        }

        /// <summary>
        /// The RESSAY and RESSAI spellings meet at RESSA, since RESSAIE differs at the sixth
        /// letter. The present and subjunctive present have eight words, giving nine entries each.
        /// The four-word imperative is reordered by BuildAllConj to RESSAIE, RESSAYEZ, RESSAYE,
        /// RESSAYONS, stored as IE, YEZ, YE, YONS.
        /// </summary>
        private static VerbConjugation build24Conj()
        {
            string rawConj =
                "Infinitif : RESSAYER\n" +
                "Indicatif présent : RESSAYE RESSAYES RESSAYONS RESSAYEZ RESSAYENT RESSAIE RESSAIES RESSAIENT\n" +
                "Indicatif imparfait : RESSAYAIS RESSAYAIT RESSAYIONS RESSAYIEZ RESSAYAIENT\n" +
                "Indicatif futur simple : RESSAYERAI RESSAYERAS RESSAYERA RESSAYERONS RESSAYEREZ RESSAYERONT RESSAIERAI RESSAIERAS RESSAIERA RESSAIERONS RESSAIEREZ RESSAIERONT\n" +
                "Indicatif passé simple : RESSAYAI RESSAYAS RESSAYA RESSAYÂMES RESSAYÂTES RESSAYÈRENT\n" +
                "Subjonctif présent : RESSAYE RESSAYES RESSAYIONS RESSAYIEZ RESSAYENT RESSAIE RESSAIES RESSAIENT\n" +
                "Subjonctif imparfait : RESSAYASSE RESSAYASSES RESSAYÂT RESSAYASSIONS RESSAYASSIEZ RESSAYASSENT\n" +
                "Conditionnel présent : RESSAYERAIS RESSAYERAIT RESSAYERIONS RESSAYERIEZ RESSAYERAIENT RESSAIERAIS RESSAIERAIT RESSAIERIONS RESSAIERIEZ RESSAIERAIENT\n" +
                "Impératif : RESSAIE RESSAYE RESSAYONS RESSAYEZ\n" +
                "Participe présent : RESSAYANT\n" +
                "Participe passé : RESSAYÉ RESSAYÉS RESSAYÉE RESSAYÉES\n";

            return BuildAllConj("ressayer", rawConj);
        }

        /// <summary>
        /// Every form keeps LANGUEY, and LANGUEYONS and LANGUEYAIS differ right after it, so the
        /// stem is seven letters and LANGUEYE becomes E.
        /// </summary>
        private static VerbConjugation build25Conj()
        {
            string rawConj =
                    "Infinitif : LANGUEYER\n" +
                    "Indicatif présent : LANGUEYE LANGUEYES LANGUEYONS LANGUEYEZ LANGUEYENT\n" +
                    "Indicatif imparfait : LANGUEYAIS LANGUEYAIT LANGUEYIONS LANGUEYIEZ LANGUEYAIENT\n" +
                    "Indicatif futur simple : LANGUEYERAI LANGUEYERAS LANGUEYERA LANGUEYERONS LANGUEYEREZ LANGUEYERONT\n" +
                    "Indicatif passé simple : LANGUEYAI LANGUEYAS LANGUEYA LANGUEYÂMES LANGUEYÂTES LANGUEYÈRENT\n" +
                    "Subjonctif présent : LANGUEYE LANGUEYES LANGUEYIONS LANGUEYIEZ LANGUEYENT\n" +
                    "Subjonctif imparfait : LANGUEYASSE LANGUEYASSES LANGUEYÂT LANGUEYASSIONS LANGUEYASSIEZ LANGUEYASSENT\n" +
                    "Conditionnel présent : LANGUEYERAIS LANGUEYERAIT LANGUEYERIONS LANGUEYERIEZ LANGUEYERAIENT\n" +
                    "Impératif : LANGUEYE LANGUEYONS LANGUEYEZ\n" +
                    "Participe présent : LANGUEYANT\n" +
                    "Participe passé : LANGUEYÉ LANGUEYÉS LANGUEYÉE LANGUEYÉES\n";

            return BuildAllConj("langueyer", rawConj);
        }

        /// <summary>
        /// NETTOIE differs from NETTOYER at the sixth letter, giving the stem NETTO; the endings
        /// then carry the Y/I alternation, such as IE and YONS.
        /// </summary>
        private static VerbConjugation build27Conj()
        {
            string rawConj =
                    "Infinitif : NETTOYER\n" +
                    "Indicatif présent : NETTOIE NETTOIES NETTOYONS NETTOYEZ NETTOIENT\n" +
                    "Indicatif imparfait : NETTOYAIS NETTOYAIT NETTOYIONS NETTOYIEZ NETTOYAIENT\n" +
                    "Indicatif futur simple : NETTOIERAI NETTOIERAS NETTOIERA NETTOIERONS NETTOIEREZ NETTOIERONT\n" +
                    "Indicatif passé simple : NETTOYAI NETTOYAS NETTOYA NETTOYÂMES NETTOYÂTES NETTOYÈRENT\n" +
                    "Subjonctif présent : NETTOIE NETTOIES NETTOYIONS NETTOYIEZ NETTOIENT\n" +
                    "Subjonctif imparfait : NETTOYASSE NETTOYASSES NETTOYÂT NETTOYASSIONS NETTOYASSIEZ NETTOYASSENT\n" +
                    "Conditionnel présent : NETTOIERAIS NETTOIERAIT NETTOIERIONS NETTOIERIEZ NETTOIERAIENT\n" +
                    "Impératif : NETTOIE NETTOYONS NETTOYEZ\n" +
                    "Participe présent : NETTOYANT\n" +
                    "Participe passé : NETTOYÉ NETTOYÉS NETTOYÉE NETTOYÉES\n";

            return BuildAllConj("nettoyer", rawConj);
        }

        /// <summary>
        /// ESSUIE differs from ESSUYER at the fifth letter, so the stem is ESSU and the endings are
        /// IE, YONS, IERAI and so on.
        /// </summary>
        private static VerbConjugation build28Conj()
        {
            string rawConj =
                    "Infinitif : ESSUYER\n" +
                    "Indicatif présent : ESSUIE ESSUIES ESSUYONS ESSUYEZ ESSUIENT\n" +
                    "Indicatif imparfait : ESSUYAIS ESSUYAIT ESSUYIONS ESSUYIEZ ESSUYAIENT\n" +
                    "Indicatif futur simple : ESSUIERAI ESSUIERAS ESSUIERA ESSUIERONS ESSUIEREZ ESSUIERONT\n" +
                    "Indicatif passé simple : ESSUYAI ESSUYAS ESSUYA ESSUYÂMES ESSUYÂTES ESSUYÈRENT\n" +
                    "Subjonctif présent : ESSUIE ESSUIES ESSUYIONS ESSUYIEZ ESSUIENT\n" +
                    "Subjonctif imparfait : ESSUYASSE ESSUYASSES ESSUYÂT ESSUYASSIONS ESSUYASSIEZ ESSUYASSENT\n" +
                    "Conditionnel présent : ESSUIERAIS ESSUIERAIT ESSUIERIONS ESSUIERIEZ ESSUIERAIENT\n" +
                    "Impératif : ESSUIE ESSUYONS ESSUYEZ\n" +
                    "Participe présent : ESSUYANT\n" +
                    "Participe passé : ESSUYÉ ESSUYÉS ESSUYÉE ESSUYÉES\n";

            return BuildAllConj("essuyer", rawConj);
        }

        /// <summary>
        /// Every finite line has four forms and the imperative has two. BuildAllConj's four-word
        /// branches copy them one per entry, with no duplication. ENTRACCUSONS differs from
        /// ENTRACCUSER at the tenth letter, so the stem is ENTRACCUS and ENTRACCUSE becomes E.
        /// </summary>
        private static VerbConjugation build29Conj()
        {
            string rawConj =
                    "Infinitif : ENTRACCUSER\n" +
                    "Indicatif présent : ENTRACCUSE ENTRACCUSONS ENTRACCUSEZ ENTRACCUSENT\n" +
                    "Indicatif imparfait : ENTRACCUSAIT ENTRACCUSIONS ENTRACCUSIEZ ENTRACCUSAIENT\n" +
                    "Indicatif futur simple : ENTRACCUSERA ENTRACCUSERONS ENTRACCUSEREZ ENTRACCUSERONT\n" +
                    "Indicatif passé simple : ENTRACCUSA ENTRACCUSÂMES ENTRACCUSÂTES ENTRACCUSÈRENT\n" +
                    "Subjonctif présent : ENTRACCUSE ENTRACCUSIONS ENTRACCUSIEZ ENTRACCUSENT\n" +
                    "Subjonctif imparfait : ENTRACCUSÂT ENTRACCUSASSIONS ENTRACCUSASSIEZ ENTRACCUSASSENT\n" +
                    "Conditionnel présent : ENTRACCUSERAIT ENTRACCUSERIONS ENTRACCUSERIEZ ENTRACCUSERAIENT\n" +
                    "Impératif : ENTRACCUSONS ENTRACCUSEZ\n" +
                    "Participe présent : ENTRACCUSANT\n" +
                    "Participe passé : ENTRACCUSÉ ENTRACCUSÉS ENTRACCUSÉE ENTRACCUSÉES\n";

            return BuildAllConj("entraccuser", rawConj);
        }

        /// <summary>
        /// Same four-form layout as entraccuser. ENTRÉGORGIONS differs from ENTRÉGORGER at the
        /// tenth letter, leaving ENTRÉGORG, so ENTRÉGORGEONS keeps EONS as its ending.
        /// </summary>
        private static VerbConjugation build30Conj()
        {
            string rawConj =
                    "Infinitif : ENTRÉGORGER\n" +
                    "Indicatif présent : ENTRÉGORGE ENTRÉGORGEONS ENTRÉGORGEZ ENTRÉGORGENT\n" +
                    "Indicatif imparfait : ENTRÉGORGEAIT ENTRÉGORGIONS ENTRÉGORGIEZ ENTRÉGORGEAIENT\n" +
                    "Indicatif futur simple : ENTRÉGORGERA ENTRÉGORGERONS ENTRÉGORGEREZ ENTRÉGORGERONT\n" +
                    "Indicatif passé simple : ENTRÉGORGEA ENTRÉGORGEÂMES ENTRÉGORGEÂTES ENTRÉGORGÈRENT\n" +
                    "Subjonctif présent : ENTRÉGORGE ENTRÉGORGIONS ENTRÉGORGIEZ ENTRÉGORGENT\n" +
                    "Subjonctif imparfait : ENTRÉGORGEÂT ENTRÉGORGEASSIONS ENTRÉGORGEASSIEZ ENTRÉGORGEASSENT\n" +
                    "Conditionnel présent : ENTRÉGORGERAIT ENTRÉGORGERIONS ENTRÉGORGERIEZ ENTRÉGORGERAIENT\n" +
                    "Impératif : ENTRÉGORGEONS ENTRÉGORGEZ\n" +
                    "Participe présent : ENTRÉGORGEANT\n" +
                    "Participe passé : ENTRÉGORGÉ ENTRÉGORGÉS ENTRÉGORGÉE ENTRÉGORGÉES\n";

            return BuildAllConj("entrégorger", rawConj);
        }

        /// <summary>
        /// Four-form lines, except the future and conditional, which hold eight words: two
        /// spellings of four forms each, copied in order by the eight-word branches. COMPÉNÉTRONS
        /// differs from COMPÉNÉTRER at the tenth letter. COMPÉNÈTRE can lower the stem at its
        /// seventh letter unless TextTool.RemoveAccentuation equates È and É.
        /// </summary>
        private static VerbConjugation build31Conj()
        {
            string rawConj =
                    "Infinitif : COMPÉNÉTRER\n" +
                    "Indicatif présent : COMPÉNÈTRE COMPÉNÉTRONS COMPÉNÉTREZ COMPÉNÈTRENT\n" +
                    "Indicatif imparfait : COMPÉNÉTRAIT COMPÉNÉTRIONS COMPÉNÉTRIEZ COMPÉNÉTRAIENT\n" +
                    "Indicatif futur simple : COMPÉNÉTRERA COMPÉNÉTRERONS COMPÉNÉTREREZ COMPÉNÉTRERONT COMPÉNÈTRERA COMPÉNÈTRERONS COMPÉNÈTREREZ COMPÉNÈTRERONT\n" +
                    "Indicatif passé simple : COMPÉNÉTRA COMPÉNÉTRÂMES COMPÉNÉTRÂTES COMPÉNÉTRÈRENT\n" +
                    "Subjonctif présent : COMPÉNÈTRE COMPÉNÉTRIONS COMPÉNÉTRIEZ COMPÉNÈTRENT\n" +
                    "Subjonctif imparfait : COMPÉNÉTRÂT COMPÉNÉTRASSIONS COMPÉNÉTRASSIEZ COMPÉNÉTRASSENT\n" +
                    "Conditionnel présent : COMPÉNÉTRERAIT COMPÉNÉTRERIONS COMPÉNÉTRERIEZ COMPÉNÉTRERAIENT COMPÉNÈTRERAIT COMPÉNÈTRERIONS COMPÉNÈTRERIEZ COMPÉNÈTRERAIENT\n" +
                    "Impératif : COMPÉNÉTRONS COMPÉNÉTREZ\n" +
                    "Participe présent : COMPÉNÉTRANT\n" +
                    "Participe passé : COMPÉNÉTRÉ COMPÉNÉTRÉS COMPÉNÉTRÉE COMPÉNÉTRÉES\n";

            return BuildAllConj("compénétrer", rawConj);
        }

        /// <summary>
        /// VAIS shares no first letter with ALLER, so the stem length is 0 and every form,
        /// including IRAI and AILLE, is stored whole.
        /// </summary>
        private static VerbConjugation build35Conj()
        {
            string rawConj =
                    "Infinitif : ALLER\n" +
                    "Indicatif présent : VAIS VAS VA ALLONS ALLEZ VONT\n" +
                    "Indicatif imparfait : ALLAIS ALLAIT ALLIONS ALLIEZ ALLAIENT\n" +
                    "Indicatif futur simple : IRAI IRAS IRA IRONS IREZ IRONT\n" +
                    "Indicatif passé simple : ALLAI ALLAS ALLA ALLÂMES ALLÂTES ALLÈRENT\n" +
                    "Subjonctif présent : AILLE AILLES ALLIONS ALLIEZ AILLENT\n" +
                    "Subjonctif imparfait : ALLASSE ALLASSES ALLÂT ALLASSIONS ALLASSIEZ ALLASSENT\n" +
                    "Conditionnel présent : IRAIS IRAIT IRIONS IRIEZ IRAIENT\n" +
                    "Impératif : VA ALLONS ALLEZ\n" +
                    "Participe présent : ALLANT\n" +
                    "Participe passé : ALLÉ ALLÉS ALLÉE ALLÉES\n";

            return BuildAllConj("aller", rawConj);
        }

        /// <summary>
        /// ENVERRAI differs from ENVOYER at the fourth letter, so the stem is only ENV even though
        /// most forms keep ENVO.
        /// </summary>
        private static VerbConjugation build36Conj()
        {
            string rawConj =
                    "Infinitif : ENVOYER\n" +
                    "Indicatif présent : ENVOIE ENVOIES ENVOYONS ENVOYEZ ENVOIENT\n" +
                    "Indicatif imparfait : ENVOYAIS ENVOYAIT ENVOYIONS ENVOYIEZ ENVOYAIENT\n" +
                    "Indicatif futur simple : ENVERRAI ENVERRAS ENVERRA ENVERRONS ENVERREZ ENVERRONT\n" +
                    "Indicatif passé simple : ENVOYAI ENVOYAS ENVOYA ENVOYÂMES ENVOYÂTES ENVOYÈRENT\n" +
                    "Subjonctif présent : ENVOIE ENVOIES ENVOYIONS ENVOYIEZ ENVOIENT\n" +
                    "Subjonctif imparfait : ENVOYASSE ENVOYASSES ENVOYÂT ENVOYASSIONS ENVOYASSIEZ ENVOYASSENT\n" +
                    "Conditionnel présent : ENVERRAIS ENVERRAIT ENVERRIONS ENVERRIEZ ENVERRAIENT\n" +
                    "Impératif : ENVOIE ENVOYONS ENVOYEZ\n" +
                    "Participe présent : ENVOYANT\n" +
                    "Participe passé : ENVOYÉ ENVOYÉS ENVOYÉE ENVOYÉES\n";

            return BuildAllConj("envoyer", rawConj);
        }

        /// <summary>
        /// The only table here whose Infinitif line has two words; FICHE and FICHER are both stored
        /// as infinitive endings. FICHONS leaves the stem at FICH, so they become E and ER. The
        /// eight-word past participle line is copied in order.
        /// </summary>
        private static VerbConjugation build37Conj()
        {
            string rawConj =
                    "Infinitif : FICHE FICHER\n" +
                    "Indicatif présent : FICHE FICHES FICHONS FICHEZ FICHENT\n" +
                    "Indicatif imparfait : FICHAIS FICHAIT FICHIONS FICHIEZ FICHAIENT\n" +
                    "Indicatif futur simple : FICHERAI FICHERAS FICHERA FICHERONS FICHEREZ FICHERONT\n" +
                    "Indicatif passé simple : FICHAI FICHAS FICHA FICHÂMES FICHÂTES FICHÈRENT\n" +
                    "Subjonctif présent : FICHE FICHES FICHIONS FICHIEZ FICHENT\n" +
                    "Subjonctif imparfait : FICHASSE FICHASSES FICHÂT FICHASSIONS FICHASSIEZ FICHASSENT\n" +
                    "Conditionnel présent : FICHERAIS FICHERAIT FICHERIONS FICHERIEZ FICHERAIENT\n" +
                    "Impératif : FICHE FICHONS FICHEZ\n" +
                    "Participe présent : FICHANT\n" +
                    "Participe passé : FICHÉ FICHU FICHÉS FICHÉE FICHÉES FICHUS FICHUE FICHUES\n";

            return BuildAllConj("ficher", rawConj);
        }

        /// <summary>
        /// FINIS and FINISSONS share FINI with FINIR, but FINÎMES differs at the fourth letter. The
        /// stem is FINI only if TextTool.RemoveAccentuation turns Î into I; otherwise it is FIN.
        /// </summary>
        private static VerbConjugation build40Conj()
        {
            string rawConj =
                    "Infinitif : FINIR\n" +
                    "Indicatif présent : FINIS FINIT FINISSONS FINISSEZ FINISSENT\n" +
                    "Indicatif imparfait : FINISSAIS FINISSAIT FINISSIONS FINISSIEZ FINISSAIENT\n" +
                    "Indicatif futur simple : FINIRAI FINIRAS FINIRA FINIRONS FINIREZ FINIRONT\n" +
                    "Indicatif passé simple : FINIS FINIT FINÎMES FINÎTES FINIRENT\n" +
                    "Subjonctif présent : FINISSE FINISSES FINISSIONS FINISSIEZ FINISSENT\n" +
                    "Subjonctif imparfait : FINISSE FINISSES FINÎT FINISSIONS FINISSIEZ FINISSENT\n" +
                    "Conditionnel présent : FINIRAIS FINIRAIT FINIRIONS FINIRIEZ FINIRAIENT\n" +
                    "Impératif : FINIS FINISSONS FINISSEZ\n" +
                    "Participe présent : FINISSANT\n" +
                    "Participe passé : FINI FINIS FINIE FINIES\n";

            return BuildAllConj("finir", rawConj);
        }

        private static VerbConjugation build41Conj()
        {
            string rawConj =
                    "Infinitif : HAÏR\n" +
                    "Indicatif présent : HAIS HAIT HAÏSSONS HAÏSSEZ HAÏSSENT\n" +
                    "Indicatif imparfait : HAÏSSAIS HAÏSSAIT HAÏSSIONS HAÏSSIEZ HAÏSSAIENT\n" +
                    "Indicatif futur simple : HAÏRAI HAÏRAS HAÏRA HAÏRONS HAÏREZ HAÏRONT\n" +
                    "Indicatif passé simple : HAÏS HAÏT HAÏMES HAÏTES HAÏRENT\n" +
                    "Subjonctif présent : HAÏSSE HAÏSSES HAÏSSIONS HAÏSSIEZ HAÏSSENT\n" +
                    "Subjonctif imparfait : HAÏSSE HAÏSSES HAÏT HAÏSSIONS HAÏSSIEZ HAÏSSENT\n" +
                    "Conditionnel présent : HAÏRAIS HAÏRAIT HAÏRIONS HAÏRIEZ HAÏRAIENT\n" +
                    "Impératif : HAIS HAÏSSONS HAÏSSEZ\n" +
                    "Participe présent : HAÏSSANT\n" +
                    "Participe passé : HAÏ HAÏS HAÏE HAÏES\n";

            return BuildAllConj("haïr", rawConj);
        }

        /// <summary>
        /// VIENS differs from VENIR at the second letter, so the stem is V, and endings such as
        /// IENS, ENONS and ÎNMES carry the rest.
        /// </summary>
        private static VerbConjugation build42Conj()
        {
            string rawConj =
                    "Infinitif : VENIR\n" +
                    "Indicatif présent : VIENS VIENT VENONS VENEZ VIENNENT\n" +
                    "Indicatif imparfait : VENAIS VENAIT VENIONS VENIEZ VENAIENT\n" +
                    "Indicatif futur simple : VIENDRAI VIENDRAS VIENDRA VIENDRONS VIENDREZ VIENDRONT\n" +
                    "Indicatif passé simple : VINS VINT VÎNMES VÎNTES VINRENT\n" +
                    "Subjonctif présent : VIENNE VIENNES VENIONS VENIEZ VIENNENT\n" +
                    "Subjonctif imparfait : VINSSE VINSSES VÎNT VINSSIONS VINSSIEZ VINSSENT\n" +
                    "Conditionnel présent : VIENDRAIS VIENDRAIT VIENDRIONS VIENDRIEZ VIENDRAIENT\n" +
                    "Impératif : VIENS VENONS VENEZ\n" +
                    "Participe présent : VENANT\n" +
                    "Participe passé : VENU VENUS VENUE VENUES\n";

            return BuildAllConj("venir", rawConj);
        }

        /// <summary>
        /// ACQUIERS differs from ACQUÉRIR at the fifth letter, so the stem is ACQU. The past
        /// participle line has three words, copied in order.
        /// </summary>
        private static VerbConjugation build43Conj()
        {
            string rawConj =
                    "Infinitif : ACQUÉRIR\n" +
                    "Indicatif présent : ACQUIERS ACQUIERT ACQUÉRONS ACQUÉREZ ACQUIÈRENT\n" +
                    "Indicatif imparfait : ACQUÉRAIS ACQUÉRAIT ACQUÉRIONS ACQUÉRIEZ ACQUÉRAIENT\n" +
                    "Indicatif futur simple : ACQUERRAI ACQUERRAS ACQUERRA ACQUERRONS ACQUERREZ ACQUERRONT\n" +
                    "Indicatif passé simple : ACQUIS ACQUIT ACQUÎMES ACQUÎTES ACQUIRENT\n" +
                    "Subjonctif présent : ACQUIÈRE ACQUIÈRES ACQUÉRIONS ACQUÉRIEZ ACQUIÈRENT\n" +
                    "Subjonctif imparfait : ACQUISSE ACQUISSES ACQUÎT ACQUISSIONS ACQUISSIEZ ACQUISSENT\n" +
                    "Conditionnel présent : ACQUERRAIS ACQUERRAIT ACQUERRIONS ACQUERRIEZ ACQUERRAIENT\n" +
                    "Impératif : ACQUIERS ACQUÉRONS ACQUÉREZ\n" +
                    "Participe présent : ACQUÉRANT\n" +
                    "Participe passé : ACQUIS ACQUISE ACQUISES\n";

            return BuildAllConj("acquérir", rawConj);
        }

        /// <summary>
        /// SENS differs from SENTIR at the fourth letter, giving the stem SEN; SENTONS becomes
        /// TONS.
        /// </summary>
        private static VerbConjugation build44Conj()
        {
            string rawConj =
                    "Infinitif : SENTIR\n" +
                    "Indicatif présent : SENS SENT SENTONS SENTEZ SENTENT\n" +
                    "Indicatif imparfait : SENTAIS SENTAIT SENTIONS SENTIEZ SENTAIENT\n" +
                    "Indicatif futur simple : SENTIRAI SENTIRAS SENTIRA SENTIRONS SENTIREZ SENTIRONT\n" +
                    "Indicatif passé simple : SENTIS SENTIT SENTÎMES SENTÎTES SENTIRENT\n" +
                    "Subjonctif présent : SENTE SENTES SENTIONS SENTIEZ SENTENT\n" +
                    "Subjonctif imparfait : SENTISSE SENTISSES SENTÎT SENTISSIONS SENTISSIEZ SENTISSENT\n" +
                    "Conditionnel présent : SENTIRAIS SENTIRAIT SENTIRIONS SENTIRIEZ SENTIRAIENT\n" +
                    "Impératif : SENS SENTONS SENTEZ\n" +
                    "Participe présent : SENTANT\n" +
                    "Participe passé : SENTI SENTIS SENTIE SENTIES\n";

            return BuildAllConj("sentir", rawConj);
        }

        /// <summary>
        /// VÊTS differs from VÊTIR at the fourth letter, giving VÊT. The accented letter is the
        /// same character inside the stem of both words, so the helper's output for Ê does not
        /// change the length.
        /// </summary>
        private static VerbConjugation build45Conj()
        {
            string rawConj =
                    "Infinitif : VÊTIR\n" +
                    "Indicatif présent : VÊTS VÊT VÊTONS VÊTEZ VÊTENT\n" +
                    "Indicatif imparfait : VÊTAIS VÊTAIT VÊTIONS VÊTIEZ VÊTAIENT\n" +
                    "Indicatif futur simple : VÊTIRAI VÊTIRAS VÊTIRA VÊTIRONS VÊTIREZ VÊTIRONT\n" +
                    "Indicatif passé simple : VÊTIS VÊTIT VÊTÎMES VÊTÎTES VÊTIRENT\n" +
                    "Subjonctif présent : VÊTE VÊTES VÊTIONS VÊTIEZ VÊTENT\n" +
                    "Subjonctif imparfait : VÊTISSE VÊTISSES VÊTÎT VÊTISSIONS VÊTISSIEZ VÊTISSENT\n" +
                    "Conditionnel présent : VÊTIRAIS VÊTIRAIT VÊTIRIONS VÊTIRIEZ VÊTIRAIENT\n" +
                    "Impératif : VÊTS VÊTONS VÊTEZ\n" +
                    "Participe présent : VÊTANT\n" +
                    "Participe passé : VÊTU VÊTUS VÊTUE VÊTUES\n";

            return BuildAllConj("vêtir", rawConj);
        }

        /// <summary>
        /// COUVERT differs from COUVRIR at the fifth letter, so the stem is COUV even though every
        /// finite form keeps COUVR.
        /// </summary>
        private static VerbConjugation build46Conj()
        {
            string rawConj =
                    "Infinitif : COUVRIR\n" +
                    "Indicatif présent : COUVRE COUVRES COUVRONS COUVREZ COUVRENT\n" +
                    "Indicatif imparfait : COUVRAIS COUVRAIT COUVRIONS COUVRIEZ COUVRAIENT\n" +
                    "Indicatif futur simple : COUVRIRAI COUVRIRAS COUVRIRA COUVRIRONS COUVRIREZ COUVRIRONT\n" +
                    "Indicatif passé simple : COUVRIS COUVRIT COUVRÎMES COUVRÎTES COUVRIRENT\n" +
                    "Subjonctif présent : COUVRE COUVRES COUVRIONS COUVRIEZ COUVRENT\n" +
                    "Subjonctif imparfait : COUVRISSE COUVRISSES COUVRÎT COUVRISSIONS COUVRISSIEZ COUVRISSENT\n" +
                    "Conditionnel présent : COUVRIRAIS COUVRIRAIT COUVRIRIONS COUVRIRIEZ COUVRIRAIENT\n" +
                    "Impératif : COUVRE COUVRONS COUVREZ\n" +
                    "Participe présent : COUVRANT\n" +
                    "Participe passé : COUVERT COUVERTS COUVERTE COUVERTES\n";

            return BuildAllConj("couvrir", rawConj);
        }

        /// <summary>
        /// CUEILLE differs from CUEILLIR at the seventh letter, so the stem is CUEILL and futures
        /// such as CUEILLERAI become ERAI.
        /// </summary>
        private static VerbConjugation build47Conj()
        {
            string rawConj =
                    "Infinitif : CUEILLIR\n" +
                    "Indicatif présent : CUEILLE CUEILLES CUEILLONS CUEILLEZ CUEILLENT\n" +
                    "Indicatif imparfait : CUEILLAIS CUEILLAIT CUEILLIONS CUEILLIEZ CUEILLAIENT\n" +
                    "Indicatif futur simple : CUEILLERAI CUEILLERAS CUEILLERA CUEILLERONS CUEILLEREZ CUEILLERONT\n" +
                    "Indicatif passé simple : CUEILLIS CUEILLIT CUEILLÎMES CUEILLÎTES CUEILLIRENT\n" +
                    "Subjonctif présent : CUEILLE CUEILLES CUEILLIONS CUEILLIEZ CUEILLENT\n" +
                    "Subjonctif imparfait : CUEILLISSE CUEILLISSES CUEILLÎT CUEILLISSIONS CUEILLISSIEZ CUEILLISSENT\n" +
                    "Conditionnel présent : CUEILLERAIS CUEILLERAIT CUEILLERIONS CUEILLERIEZ CUEILLERAIENT\n" +
                    "Impératif : CUEILLE CUEILLONS CUEILLEZ\n" +
                    "Participe présent : CUEILLANT\n" +
                    "Participe passé : CUEILLI CUEILLIS CUEILLIE CUEILLIES\n";

            return BuildAllConj("cueillir", rawConj);
        }

        /// <summary>
        /// The future and conditional list both an IR and an ER spelling: twelve future words
        /// copied in order, and ten conditional words expanded to twelve. ASSAILLE stops the stem
        /// at ASSAILL.
        /// </summary>
        private static VerbConjugation build48Conj()
        {
            string rawConj =
                    "Infinitif : ASSAILLIR\n" +
                    "Indicatif présent : ASSAILLE ASSAILLES ASSAILLONS ASSAILLEZ ASSAILLENT\n" +
                    "Indicatif imparfait : ASSAILLAIS ASSAILLAIT ASSAILLIONS ASSAILLIEZ ASSAILLAIENT\n" +
                    "Indicatif futur simple : ASSAILLIRAI ASSAILLIRAS ASSAILLIRA ASSAILLIRONS ASSAILLIREZ ASSAILLIRONT ASSAILLERAI ASSAILLERAS ASSAILLERA ASSAILLERONS ASSAILLEREZ ASSAILLERONT\n" +
                    "Indicatif passé simple : ASSAILLIS ASSAILLIT ASSAILLÎMES ASSAILLÎTES ASSAILLIRENT\n" +
                    "Subjonctif présent : ASSAILLE ASSAILLES ASSAILLIONS ASSAILLIEZ ASSAILLENT\n" +
                    "Subjonctif imparfait : ASSAILLISSE ASSAILLISSES ASSAILLÎT ASSAILLISSIONS ASSAILLISSIEZ ASSAILLISSENT\n" +
                    "Conditionnel présent : ASSAILLIRAIS ASSAILLIRAIT ASSAILLIRIONS ASSAILLIRIEZ ASSAILLIRAIENT ASSAILLERAIS ASSAILLERAIT ASSAILLERIONS ASSAILLERIEZ ASSAILLERAIENT\n" +
                    "Impératif : ASSAILLE ASSAILLONS ASSAILLEZ\n" +
                    "Participe présent : ASSAILLANT\n" +
                    "Participe passé : ASSAILLI ASSAILLIS ASSAILLIE ASSAILLIES\n";

            return BuildAllConj("assaillir", rawConj);
        }

        /// <summary>
        /// BOUS differs from BOUILLIR at the fourth letter, so the stem is BOU and BOUILLONS
        /// becomes ILLONS.
        /// </summary>
        private static VerbConjugation build49Conj()
        {
            string rawConj =
                    "Infinitif : BOUILLIR\n" +
                    "Indicatif présent : BOUS BOUT BOUILLONS BOUILLEZ BOUILLENT\n" +
                    "Indicatif imparfait : BOUILLAIS BOUILLAIT BOUILLIONS BOUILLIEZ BOUILLAIENT\n" +
                    "Indicatif futur simple : BOUILLIRAI BOUILLIRAS BOUILLIRA BOUILLIRONS BOUILLIREZ BOUILLIRONT\n" +
                    "Indicatif passé simple : BOUILLIS BOUILLIT BOUILLÎMES BOUILLÎTES BOUILLIRENT\n" +
                    "Subjonctif présent : BOUILLE BOUILLES BOUILLIONS BOUILLIEZ BOUILLENT\n" +
                    "Subjonctif imparfait : BOUILLISSE BOUILLISSES BOUILLÎT BOUILLISSIONS BOUILLISSIEZ BOUILLISSENT\n" +
                    "Conditionnel présent : BOUILLIRAIS BOUILLIRAIT BOUILLIRIONS BOUILLIRIEZ BOUILLIRAIENT\n" +
                    "Impératif : BOUS BOUILLONS BOUILLEZ\n" +
                    "Participe présent : BOUILLANT\n" +
                    "Participe passé : BOUILLI BOUILLIS BOUILLIE BOUILLIES\n";

            return BuildAllConj("bouillir", rawConj);
        }

        /// <summary>
        /// DORS differs from DORMIR at the fourth letter, giving the stem DOR; DORMONS becomes
        /// MONS.
        /// </summary>
        private static VerbConjugation build50Conj()
        {
            string rawConj =
                    "Infinitif : DORMIR\n" +
                    "Indicatif présent : DORS DORT DORMONS DORMEZ DORMENT\n" +
                    "Indicatif imparfait : DORMAIS DORMAIT DORMIONS DORMIEZ DORMAIENT\n" +
                    "Indicatif futur simple : DORMIRAI DORMIRAS DORMIRA DORMIRONS DORMIREZ DORMIRONT\n" +
                    "Indicatif passé simple : DORMIS DORMIT DORMÎMES DORMÎTES DORMIRENT\n" +
                    "Subjonctif présent : DORME DORMES DORMIONS DORMIEZ DORMENT\n" +
                    "Subjonctif imparfait : DORMISSE DORMISSES DORMÎT DORMISSIONS DORMISSIEZ DORMISSENT\n" +
                    "Conditionnel présent : DORMIRAIS DORMIRAIT DORMIRIONS DORMIRIEZ DORMIRAIENT\n" +
                    "Impératif : DORS DORMONS DORMEZ\n" +
                    "Participe présent : DORMANT\n" +
                    "Participe passé : DORMI DORMIS DORMIE DORMIES\n";

            return BuildAllConj("dormir", rawConj);
        }

        /// <summary>
        /// COURS and COURRAI both differ from COURIR at the fifth letter, so the stem is COUR and
        /// the doubled R of the future stays in the ending.
        /// </summary>
        private static VerbConjugation build51Conj()
        {
            string rawConj =
                    "Infinitif : COURIR\n" +
                    "Indicatif présent : COURS COURT COURONS COUREZ COURENT\n" +
                    "Indicatif imparfait : COURAIS COURAIT COURIONS COURIEZ COURAIENT\n" +
                    "Indicatif futur simple : COURRAI COURRAS COURRA COURRONS COURREZ COURRONT\n" +
                    "Indicatif passé simple : COURUS COURUT COURÛMES COURÛTES COURURENT\n" +
                    "Subjonctif présent : COURE COURES COURIONS COURIEZ COURENT\n" +
                    "Subjonctif imparfait : COURUSSE COURUSSES COURÛT COURUSSIONS COURUSSIEZ COURUSSENT\n" +
                    "Conditionnel présent : COURRAIS COURRAIT COURRIONS COURRIEZ COURRAIENT\n" +
                    "Impératif : COURS COURONS COUREZ\n" +
                    "Participe présent : COURANT\n" +
                    "Participe passé : COURU COURUS COURUE COURUES\n";

            return BuildAllConj("courir", rawConj);
        }

        /// <summary>
        /// SERS differs from SERVIR at the fourth letter, giving the stem SER; SERVONS becomes
        /// VONS.
        /// </summary>
        private static VerbConjugation build52Conj()
        {
            string rawConj =
                    "Infinitif : SERVIR\n" +
                    "Indicatif présent : SERS SERT SERVONS SERVEZ SERVENT\n" +
                    "Indicatif imparfait : SERVAIS SERVAIT SERVIONS SERVIEZ SERVAIENT\n" +
                    "Indicatif futur simple : SERVIRAI SERVIRAS SERVIRA SERVIRONS SERVIREZ SERVIRONT\n" +
                    "Indicatif passé simple : SERVIS SERVIT SERVÎMES SERVÎTES SERVIRENT\n" +
                    "Subjonctif présent : SERVE SERVES SERVIONS SERVIEZ SERVENT\n" +
                    "Subjonctif imparfait : SERVISSE SERVISSES SERVÎT SERVISSIONS SERVISSIEZ SERVISSENT\n" +
                    "Conditionnel présent : SERVIRAIS SERVIRAIT SERVIRIONS SERVIRIEZ SERVIRAIENT\n" +
                    "Impératif : SERS SERVONS SERVEZ\n" +
                    "Participe présent : SERVANT\n" +
                    "Participe passé : SERVI SERVIS SERVIE SERVIES\n";

            return BuildAllConj("servir", rawConj);
        }

        /// <summary>
        /// FUYONS differs from FUIR at the third letter, so the stem is FU and FUIS becomes IS.
        /// </summary>
        private static VerbConjugation build53Conj()
        {
            string rawConj =
                    "Infinitif : FUIR\n" +
                    "Indicatif présent : FUIS FUIT FUYONS FUYEZ FUIENT\n" +
                    "Indicatif imparfait : FUYAIS FUYAIT FUYIONS FUYIEZ FUYAIENT\n" +
                    "Indicatif futur simple : FUIRAI FUIRAS FUIRA FUIRONS FUIREZ FUIRONT\n" +
                    "Indicatif passé simple : FUIS FUIT FUÎMES FUÎTES FUIRENT\n" +
                    "Subjonctif présent : FUIE FUIES FUYIONS FUYIEZ FUIENT\n" +
                    "Subjonctif imparfait : FUISSE FUISSES FUÎT FUISSIONS FUISSIEZ FUISSENT\n" +
                    "Conditionnel présent : FUIRAIS FUIRAIT FUIRIONS FUIRIEZ FUIRAIENT\n" +
                    "Impératif : FUIS FUYONS FUYEZ\n" +
                    "Participe présent : FUYANT\n" +
                    "Participe passé : FUI FUIS FUIE FUIES\n";

            return BuildAllConj("fuir", rawConj);
        }

        /// <summary>
        /// CHAUVONS differs from CHAUVIR at the sixth letter, giving CHAUV. The past participle has
        /// a single word, which the cascade copies alone.
        /// </summary>
        private static VerbConjugation build54Conj()
        {
            string rawConj =
                    "Infinitif : CHAUVIR\n" +
                    "Indicatif présent : CHAUVIS CHAUVIT CHAUVONS CHAUVEZ CHAUVENT\n" +
                    "Indicatif imparfait : CHAUVAIS CHAUVAIT CHAUVIONS CHAUVIEZ CHAUVAIENT\n" +
                    "Indicatif futur simple : CHAUVIRAI CHAUVIRAS CHAUVIRA CHAUVIRONS CHAUVIREZ CHAUVIRONT\n" +
                    "Indicatif passé simple : CHAUVIS CHAUVIT CHAUVÎMES CHAUVÎTES CHAUVIRENT\n" +
                    "Subjonctif présent : CHAUVE CHAUVES CHAUVIONS CHAUVIEZ CHAUVENT\n" +
                    "Subjonctif imparfait : CHAUVISSE CHAUVISSES CHAUVÎT CHAUVISSIONS CHAUVISSIEZ CHAUVISSENT\n" +
                    "Conditionnel présent : CHAUVIRAIS CHAUVIRAIT CHAUVIRIONS CHAUVIRIEZ CHAUVIRAIENT\n" +
                    "Impératif : CHAUVIS CHAUVONS CHAUVEZ\n" +
                    "Participe présent : CHAUVANT\n" +
                    "Participe passé : CHAUVI\n";

            return BuildAllConj("chauvir", rawConj);
        }

        /// <summary>
        /// The imparfait has ten words, FLEUR… and FLOR… spellings, expanded to twelve entries with
        /// each group's first word doubled; the present participle has two words. FLORISSAIS
        /// differs from FLEURIR at the third letter, so the stem is FL.
        /// </summary>
        private static VerbConjugation build60Conj()
        {
            string rawConj =
                    "Infinitif : FLEURIR\n" +
                    "Indicatif présent : FLEURIS FLEURIT FLEURISSONS FLEURISSEZ FLEURISSENT\n" +
                    "Indicatif imparfait : FLEURISSAIS FLEURISSAIT FLEURISSIONS FLEURISSIEZ FLEURISSAIENT FLORISSAIS FLORISSAIT FLORISSIONS FLORISSIEZ FLORISSAIENT\n" +
                    "Indicatif futur simple : FLEURIRAI FLEURIRAS FLEURIRA FLEURIRONS FLEURIREZ FLEURIRONT\n" +
                    "Indicatif passé simple : FLEURIS FLEURIT FLEURÎMES FLEURÎTES FLEURIRENT\n" +
                    "Subjonctif présent : FLEURISSE FLEURISSES FLEURISSIONS FLEURISSIEZ FLEURISSENT\n" +
                    "Subjonctif imparfait : FLEURISSE FLEURISSES FLEURÎT FLEURISSIONS FLEURISSIEZ FLEURISSENT\n" +
                    "Conditionnel présent : FLEURIRAIS FLEURIRAIT FLEURIRIONS FLEURIRIEZ FLEURIRAIENT\n" +
                    "Impératif : FLEURIS FLEURISSONS FLEURISSEZ\n" +
                    "Participe présent : FLEURISSANT FLORISSANT\n" +
                    "Participe passé : FLEURI FLEURIS FLEURIE FLEURIES\n";

            return BuildAllConj("fleurir", rawConj);
        }

        /// <summary>
        /// FAILLIS matches FAILLIR through FAILLI, but FAILLÎMES differs at the sixth letter, so
        /// the stem keeps six letters only if TextTool.RemoveAccentuation turns Î into I. The past
        /// participle has one word.
        /// </summary>
        private static VerbConjugation build61Conj()
        {
            string rawConj =
                    "Infinitif : FAILLIR\n" +
                    "Indicatif présent : FAILLIS FAILLIT FAILLISSONS FAILLISSEZ FAILLISSENT\n" +
                    "Indicatif imparfait : FAILLISSAIS FAILLISSAIT FAILLISSIONS FAILLISSIEZ FAILLISSAIENT\n" +
                    "Indicatif futur simple : FAILLIRAI FAILLIRAS FAILLIRA FAILLIRONS FAILLIREZ FAILLIRONT\n" +
                    "Indicatif passé simple : FAILLIS FAILLIT FAILLÎMES FAILLÎTES FAILLIRENT\n" +
                    "Subjonctif présent : FAILLISSE FAILLISSES FAILLISSIONS FAILLISSIEZ FAILLISSENT\n" +
                    "Subjonctif imparfait : FAILLISSE FAILLISSES FAILLÎT FAILLISSIONS FAILLISSIEZ FAILLISSENT\n" +
                    "Conditionnel présent : FAILLIRAIS FAILLIRAIT FAILLIRIONS FAILLIRIEZ FAILLIRAIENT\n" +
                    "Impératif : FAILLIS FAILLISSONS FAILLISSEZ\n" +
                    "Participe présent : FAILLISSANT\n" +
                    "Participe passé : FAILLI\n";

            return BuildAllConj("faillir", rawConj);
        }

        /// <summary>
        /// MEURS differs from MOURIR at the second letter, leaving the stem M; MORT becomes ORT.
        /// </summary>
        private static VerbConjugation build62Conj()
        {
            string rawConj =
                    "Infinitif : MOURIR\n" +
                    "Indicatif présent : MEURS MEURT MOURONS MOUREZ MEURENT\n" +
                    "Indicatif imparfait : MOURAIS MOURAIT MOURIONS MOURIEZ MOURAIENT\n" +
                    "Indicatif futur simple : MOURRAI MOURRAS MOURRA MOURRONS MOURREZ MOURRONT\n" +
                    "Indicatif passé simple : MOURUS MOURUT MOURÛMES MOURÛTES MOURURENT\n" +
                    "Subjonctif présent : MEURE MEURES MOURIONS MOURIEZ MEURENT\n" +
                    "Subjonctif imparfait : MOURUSSE MOURUSSES MOURÛT MOURUSSIONS MOURUSSIEZ MOURUSSENT\n" +
                    "Conditionnel présent : MOURRAIS MOURRAIT MOURRIONS MOURRIEZ MOURRAIENT\n" +
                    "Impératif : MEURS MOURONS MOUREZ\n" +
                    "Participe présent : MOURANT\n" +
                    "Participe passé : MORT MORTS MORTE MORTES\n";

            return BuildAllConj("mourir", rawConj);
        }

        /// <summary>
        /// Every form begins with AMUÏ, and AMUÏS differs from AMUÏR at the fifth letter, so the
        /// stem is four letters and the past participle AMUÏ is stored as an empty ending.
        /// </summary>
        private static VerbConjugation build63Conj()
        {
            string rawConj =
                    "Infinitif : AMUÏR\n" +
                    "Indicatif présent : AMUÏS AMUÏT AMUÏSSONS AMUÏSSEZ AMUÏSSENT\n" +
                    "Indicatif imparfait : AMUÏSSAIS AMUÏSSAIT AMUÏSSIONS AMUÏSSIEZ AMUÏSSAIENT\n" +
                    "Indicatif futur simple : AMUÏRAI AMUÏRAS AMUÏRA AMUÏRONS AMUÏREZ AMUÏRONT\n" +
                    "Indicatif passé simple : AMUÏS AMUÏT AMUÏMES AMUÏTES AMUÏRENT\n" +
                    "Subjonctif présent : AMUÏSSE AMUÏSSES AMUÏSSIONS AMUÏSSIEZ AMUÏSSENT\n" +
                    "Subjonctif imparfait : AMUÏSSE AMUÏSSES AMUÏT AMUÏSSIONS AMUÏSSIEZ AMUÏSSENT\n" +
                    "Conditionnel présent : AMUÏRAIS AMUÏRAIT AMUÏRIONS AMUÏRIEZ AMUÏRAIENT\n" +
                    "Impératif : AMUÏS AMUÏSSONS AMUÏSSEZ\n" +
                    "Participe présent : AMUÏSSANT\n" +
                    "Participe passé : AMUÏ AMUÏS AMUÏE AMUÏES\n";

            return BuildAllConj("amuïr", rawConj);
        }

        /// <summary>
        /// Two spellings give the present, imperfect and subjunctive present ten words each, all
        /// expanded to twelve entries; there is also a six-word imperative and a two-word present
        /// participle. OIS differs from OUÏR at the second letter, so the stem is O.
        /// </summary>
        private static VerbConjugation build64Conj()
        {
            string rawConj =
                    "Infinitif : OUÏR\n" +
                    "Indicatif présent : OUÏS OUÏT OUÏSSONS OUÏSSEZ OUÏSSENT OIS OIT OYONS OYEZ OIENT\n" +
                    "Indicatif imparfait : OUÏSSAIS OUÏSSAIT OUÏSSIONS OUÏSSIEZ OUÏSSAIENT OYAIS OYAIT OYIONS OYIEZ OYAIENT\n" +
                    "Indicatif futur simple : OUÏRAI OUÏRAS OUÏRA OUÏRONS OUÏREZ OUÏRONT\n" +
                    "Indicatif passé simple : OUÏS OUÏT OUÏMES OUÏTES OUÏRENT\n" +
                    "Subjonctif présent : OUÏSSE OUÏSSES OUÏSSIONS OUÏSSIEZ OUÏSSENT OIE OIES OYIONS OYIEZ OIENT\n" +
                    "Subjonctif imparfait : OUÏSSE OUÏSSES OUÏT OUÏSSIONS OUÏSSIEZ OUÏSSENT\n" +
                    "Conditionnel présent : OUÏRAIS OUÏRAIT OUÏRIONS OUÏRIEZ OUÏRAIENT\n" +
                    "Impératif : OUÏS OIS OUÏSSONS OYONS OUÏSSEZ OYEZ\n" +
                    "Participe présent : OUÏSSANT OYANT\n" +
                    "Participe passé : OUÏ OUÏS OUÏE OUÏES\n";

            return BuildAllConj("ouïr", rawConj);
        }

        /// <summary>
        /// RECEVRAI caps the stem at RECEV, and REÇOIS lowers it at the third letter. The stem
        /// becomes REC if TextTool.RemoveAccentuation maps Ç to C (REÇOIS then differs at the
        /// fourth letter); otherwise it becomes RE.
        /// </summary>
        private static VerbConjugation build70Conj()
        {
            string rawConj =
                    "Infinitif : RECEVOIR\n" +
                    "Indicatif présent : REÇOIS REÇOIT RECEVONS RECEVEZ REÇOIVENT\n" +
                    "Indicatif imparfait : RECEVAIS RECEVAIT RECEVIONS RECEVIEZ RECEVAIENT\n" +
                    "Indicatif futur simple : RECEVRAI RECEVRAS RECEVRA RECEVRONS RECEVREZ RECEVRONT\n" +
                    "Indicatif passé simple : REÇUS REÇUT REÇÛMES REÇÛTES REÇURENT\n" +
                    "Subjonctif présent : REÇOIVE REÇOIVES RECEVIONS RECEVIEZ REÇOIVENT\n" +
                    "Subjonctif imparfait : REÇUSSE REÇUSSES REÇÛT REÇUSSIONS REÇUSSIEZ REÇUSSENT\n" +
                    "Conditionnel présent : RECEVRAIS RECEVRAIT RECEVRIONS RECEVRIEZ RECEVRAIENT\n" +
                    "Impératif : REÇOIS RECEVONS RECEVEZ\n" +
                    "Participe présent : RECEVANT\n" +
                    "Participe passé : REÇU REÇUS REÇUE REÇUES\n";

            return BuildAllConj("recevoir", rawConj);
        }

        /// <summary>
        /// VERRAI and VU differ from VOIR at the second letter, so the stem is V.
        /// </summary>
        private static VerbConjugation build71Conj()
        {
            string rawConj =
                    "Infinitif : VOIR\n" +
                    "Indicatif présent : VOIS VOIT VOYONS VOYEZ VOIENT\n" +
                    "Indicatif imparfait : VOYAIS VOYAIT VOYIONS VOYIEZ VOYAIENT\n" +
                    "Indicatif futur simple : VERRAI VERRAS VERRA VERRONS VERREZ VERRONT\n" +
                    "Indicatif passé simple : VIS VIT VÎMES VÎTES VIRENT\n" +
                    "Subjonctif présent : VOIE VOIES VOYIONS VOYIEZ VOIENT\n" +
                    "Subjonctif imparfait : VISSE VISSES VÎT VISSIONS VISSIEZ VISSENT\n" +
                    "Conditionnel présent : VERRAIS VERRAIT VERRIONS VERRIEZ VERRAIENT\n" +
                    "Impératif : VOIS VOYONS VOYEZ\n" +
                    "Participe présent : VOYANT\n" +
                    "Participe passé : VU VUS VUE VUES\n";

            return BuildAllConj("voir", rawConj);
        }

        /// <summary>
        /// PRÉVIS and PRÉVU differ from PRÉVOIR at the fifth letter, giving PRÉV.
        /// </summary>
        private static VerbConjugation build72Conj()
        {
            string rawConj =
                    "Infinitif : PRÉVOIR\n" +
                    "Indicatif présent : PRÉVOIS PRÉVOIT PRÉVOYONS PRÉVOYEZ PRÉVOIENT\n" +
                    "Indicatif imparfait : PRÉVOYAIS PRÉVOYAIT PRÉVOYIONS PRÉVOYIEZ PRÉVOYAIENT\n" +
                    "Indicatif futur simple : PRÉVOIRAI PRÉVOIRAS PRÉVOIRA PRÉVOIRONS PRÉVOIREZ PRÉVOIRONT\n" +
                    "Indicatif passé simple : PRÉVIS PRÉVIT PRÉVÎMES PRÉVÎTES PRÉVIRENT\n" +
                    "Subjonctif présent : PRÉVOIE PRÉVOIES PRÉVOYIONS PRÉVOYIEZ PRÉVOIENT\n" +
                    "Subjonctif imparfait : PRÉVISSE PRÉVISSES PRÉVÎT PRÉVISSIONS PRÉVISSIEZ PRÉVISSENT\n" +
                    "Conditionnel présent : PRÉVOIRAIS PRÉVOIRAIT PRÉVOIRIONS PRÉVOIRIEZ PRÉVOIRAIENT\n" +
                    "Impératif : PRÉVOIS PRÉVOYONS PRÉVOYEZ\n" +
                    "Participe présent : PRÉVOYANT\n" +
                    "Participe passé : PRÉVU PRÉVUS PRÉVUE PRÉVUES\n";

            return BuildAllConj("prévoir", rawConj);
        }

        /// <summary>
        /// POURVUS differs from POURVOIR at the sixth letter, giving POURV; POURVOIE becomes OIE.
        /// </summary>
        private static VerbConjugation build73Conj()
        {
            string rawConj =
                    "Infinitif : POURVOIR\n" +
                    "Indicatif présent : POURVOIS POURVOIT POURVOYONS POURVOYEZ POURVOIENT\n" +
                    "Indicatif imparfait : POURVOYAIS POURVOYAIT POURVOYIONS POURVOYIEZ POURVOYAIENT\n" +
                    "Indicatif futur simple : POURVOIRAI POURVOIRAS POURVOIRA POURVOIRONS POURVOIREZ POURVOIRONT\n" +
                    "Indicatif passé simple : POURVUS POURVUT POURVÛMES POURVÛTES POURVURENT\n" +
                    "Subjonctif présent : POURVOIE POURVOIES POURVOYIONS POURVOYIEZ POURVOIENT\n" +
                    "Subjonctif imparfait : POURVUSSE POURVUSSES POURVÛT POURVUSSIONS POURVUSSIEZ POURVUSSENT\n" +
                    "Conditionnel présent : POURVOIRAIS POURVOIRAIT POURVOIRIONS POURVOIRIEZ POURVOIRAIENT\n" +
                    "Impératif : POURVOIS POURVOYONS POURVOYEZ\n" +
                    "Participe présent : POURVOYANT\n" +
                    "Participe passé : POURVU POURVUS POURVUE POURVUES\n";

            return BuildAllConj("pourvoir", rawConj);
        }

        /// <summary>
        /// SUS differs from SAVOIR at the second letter, so the stem is S and SACHE becomes ACHE.
        /// </summary>
        private static VerbConjugation build74Conj()
        {
            string rawConj =
                    "Infinitif : SAVOIR\n" +
                    "Indicatif présent : SAIS SAIT SAVONS SAVEZ SAVENT\n" +
                    "Indicatif imparfait : SAVAIS SAVAIT SAVIONS SAVIEZ SAVAIENT\n" +
                    "Indicatif futur simple : SAURAI SAURAS SAURA SAURONS SAUREZ SAURONT\n" +
                    "Indicatif passé simple : SUS SUT SÛMES SÛTES SURENT\n" +
                    "Subjonctif présent : SACHE SACHES SACHIONS SACHIEZ SACHENT\n" +
                    "Subjonctif imparfait : SUSSE SUSSES SÛT SUSSIONS SUSSIEZ SUSSENT\n" +
                    "Conditionnel présent : SAURAIS SAURAIT SAURIONS SAURIEZ SAURAIENT\n" +
                    "Impératif : SACHE SACHONS SACHEZ\n" +
                    "Participe présent : SACHANT\n" +
                    "Participe passé : SU SUS SUE SUES\n";

            return BuildAllConj("savoir", rawConj);
        }

        /// <summary>
        /// DOIS differs from DEVOIR at the second letter, so the stem is D and DÛ becomes Û.
        /// </summary>
        private static VerbConjugation build75Conj()
        {
            string rawConj =
                    "Infinitif : DEVOIR\n" +
                    "Indicatif présent : DOIS DOIT DEVONS DEVEZ DOIVENT\n" +
                    "Indicatif imparfait : DEVAIS DEVAIT DEVIONS DEVIEZ DEVAIENT\n" +
                    "Indicatif futur simple : DEVRAI DEVRAS DEVRA DEVRONS DEVREZ DEVRONT\n" +
                    "Indicatif passé simple : DUS DUT DÛMES DÛTES DURENT\n" +
                    "Subjonctif présent : DOIVE DOIVES DEVIONS DEVIEZ DOIVENT\n" +
                    "Subjonctif imparfait : DUSSE DUSSES DÛT DUSSIONS DUSSIEZ DUSSENT\n" +
                    "Conditionnel présent : DEVRAIS DEVRAIT DEVRIONS DEVRIEZ DEVRAIENT\n" +
                    "Impératif : DOIS DEVONS DEVEZ\n" +
                    "Participe présent : DEVANT\n" +
                    "Participe passé : DÛ DUS DUE DUES\n";

            return BuildAllConj("devoir", rawConj);
        }

        /// <summary>
        /// There is no Impératif line, so that section stays empty. The six present words,
        /// including both PEUX and PUIS, are copied one per entry in order. The one-word past
        /// participle PU, like PEUX, leaves the stem at P.
        /// </summary>
        private static VerbConjugation build76Conj()
        {
            string rawConj =
                    "Infinitif : POUVOIR\n" +
                    "Indicatif présent : PEUX PUIS PEUT POUVONS POUVEZ PEUVENT\n" +
                    "Indicatif imparfait : POUVAIS POUVAIT POUVIONS POUVIEZ POUVAIENT\n" +
                    "Indicatif futur simple : POURRAI POURRAS POURRA POURRONS POURREZ POURRONT\n" +
                    "Indicatif passé simple : PUS PUT PÛMES PÛTES PURENT\n" +
                    "Subjonctif présent : PUISSE PUISSES PUISSIONS PUISSIEZ PUISSENT\n" +
                    "Subjonctif imparfait : PUSSE PUSSES PÛT PUSSIONS PUSSIEZ PUSSENT\n" +
                    "Conditionnel présent : POURRAIS POURRAIT POURRIONS POURRIEZ POURRAIENT\n" +
                    "Participe présent : POUVANT\n" +
                    "Participe passé : PU\n";

            return BuildAllConj("pouvoir", rawConj);
        }

        /// <summary>
        /// MEUS differs from MOUVOIR at the second letter, so the stem is M.
        /// </summary>
        private static VerbConjugation build77Conj()
        {
            string rawConj =
                    "Infinitif : MOUVOIR\n" +
                    "Indicatif présent : MEUS MEUT MOUVONS MOUVEZ MEUVENT\n" +
                    "Indicatif imparfait : MOUVAIS MOUVAIT MOUVIONS MOUVIEZ MOUVAIENT\n" +
                    "Indicatif futur simple : MOUVRAI MOUVRAS MOUVRA MOUVRONS MOUVREZ MOUVRONT\n" +
                    "Indicatif passé simple : MUS MUT MÛMES MÛTES MURENT\n" +
                    "Subjonctif présent : MEUVE MEUVES MOUVIONS MOUVIEZ MEUVENT\n" +
                    "Subjonctif imparfait : MUSSE MUSSES MÛT MUSSIONS MUSSIEZ MUSSENT\n" +
                    "Conditionnel présent : MOUVRAIS MOUVRAIT MOUVRIONS MOUVRIEZ MOUVRAIENT\n" +
                    "Impératif : MEUS MOUVONS MOUVEZ\n" +
                    "Participe présent : MOUVANT\n" +
                    "Participe passé : MÛ MUS MUE MUES\n";

            return BuildAllConj("mouvoir", rawConj);
        }


        /// <summary>
        /// VAUX differs from VALOIR at the third letter, giving the stem VA; VAILLE becomes ILLE.
        /// </summary>
        private static VerbConjugation build78Conj()
        {
            string rawConj =
                    "Infinitif : VALOIR\n" +
                    "Indicatif présent : VAUX VAUT VALONS VALEZ VALENT\n" +
                    "Indicatif imparfait : VALAIS VALAIT VALIONS VALIEZ VALAIENT\n" +
                    "Indicatif futur simple : VAUDRAI VAUDRAS VAUDRA VAUDRONS VAUDREZ VAUDRONT\n" +
                    "Indicatif passé simple : VALUS VALUT VALÛMES VALÛTES VALURENT\n" +
                    "Subjonctif présent : VAILLE VAILLES VALIONS VALIEZ VAILLENT\n" +
                    "Subjonctif imparfait : VALUSSE VALUSSES VALÛT VALUSSIONS VALUSSIEZ VALUSSENT\n" +
                    "Conditionnel présent : VAUDRAIS VAUDRAIT VAUDRIONS VAUDRIEZ VAUDRAIENT\n" +
                    "Impératif : VAUX VALONS VALEZ\n" +
                    "Participe présent : VALANT\n" +
                    "Participe passé : VALU VALUS VALUE VALUES\n";

            return BuildAllConj("valoir", rawConj);
        }

        /// <summary>
        /// PRÉVAUX differs from PRÉVALOIR at the sixth letter, giving PRÉVA.
        /// </summary>
        private static VerbConjugation build79Conj()
        {
            string rawConj =
                    "Infinitif : PRÉVALOIR\n" +
                    "Indicatif présent : PRÉVAUX PRÉVAUT PRÉVALONS PRÉVALEZ PRÉVALENT\n" +
                    "Indicatif imparfait : PRÉVALAIS PRÉVALAIT PRÉVALIONS PRÉVALIEZ PRÉVALAIENT\n" +
                    "Indicatif futur simple : PRÉVAUDRAI PRÉVAUDRAS PRÉVAUDRA PRÉVAUDRONS PRÉVAUDREZ PRÉVAUDRONT\n" +
                    "Indicatif passé simple : PRÉVALUS PRÉVALUT PRÉVALÛMES PRÉVALÛTES PRÉVALURENT\n" +
                    "Subjonctif présent : PRÉVALE PRÉVALES PRÉVALIONS PRÉVALIEZ PRÉVALENT\n" +
                    "Subjonctif imparfait : PRÉVALUSSE PRÉVALUSSES PRÉVALÛT PRÉVALUSSIONS PRÉVALUSSIEZ PRÉVALUSSENT\n" +
                    "Conditionnel présent : PRÉVAUDRAIS PRÉVAUDRAIT PRÉVAUDRIONS PRÉVAUDRIEZ PRÉVAUDRAIENT\n" +
                    "Impératif : PRÉVAUX PRÉVALONS PRÉVALEZ\n" +
                    "Participe présent : PRÉVALANT\n" +
                    "Participe passé : PRÉVALU PRÉVALUS PRÉVALUE PRÉVALUES\n";

            return BuildAllConj("prévaloir", rawConj);
        }

        /// <summary>
        /// The imperative lists six words, VEUX and VEUILLE forms side by side, which the six-word
        /// branch copies in order. VEUX differs from VOULOIR at the second letter, so the stem is
        /// V.
        /// </summary>
        private static VerbConjugation build80Conj()
        {
            string rawConj =
                    "Infinitif : VOULOIR\n" +
                    "Indicatif présent : VEUX VEUT VOULONS VOULEZ VEULENT\n" +
                    "Indicatif imparfait : VOULAIS VOULAIT VOULIONS VOULIEZ VOULAIENT\n" +
                    "Indicatif futur simple : VOUDRAI VOUDRAS VOUDRA VOUDRONS VOUDREZ VOUDRONT\n" +
                    "Indicatif passé simple : VOULUS VOULUT VOULÛMES VOULÛTES VOULURENT\n" +
                    "Subjonctif présent : VEUILLE VEUILLES VOULIONS VOULIEZ VEUILLENT\n" +
                    "Subjonctif imparfait : VOULUSSE VOULUSSES VOULÛT VOULUSSIONS VOULUSSIEZ VOULUSSENT\n" +
                    "Conditionnel présent : VOUDRAIS VOUDRAIT VOUDRIONS VOUDRIEZ VOUDRAIENT\n" +
                    "Impératif : VEUX VEUILLE VOULONS VEUILLONS VOULEZ VEUILLEZ\n" +
                    "Participe présent : VOULANT\n" +
                    "Participe passé : VOULU VOULUS VOULUE VOULUES\n";

            return BuildAllConj("vouloir", rawConj);
        }

        /// <summary>
        /// Two spellings run through this model. The ten-word present, imperfect and subjunctive
        /// present lines each expand to twelve entries. The future has twelve words, the
        /// conditional ten, the imperative six and the present participle two. ASSIEDS differs from
        /// ASSEOIR at the fourth letter, so the stem is ASS.
        /// </summary>
        private static VerbConjugation build81Conj()
        {
            string rawConj =
                    "Infinitif : ASSEOIR\n" +
                    "Indicatif présent : ASSIEDS ASSIED ASSEYONS ASSEYEZ ASSEYENT ASSOIS ASSOIT ASSOYONS ASSOYEZ ASSOIENT\n" +
                    "Indicatif imparfait : ASSEYAIS ASSEYAIT ASSEYIONS ASSEYIEZ ASSEYAIENT ASSOYAIS ASSOYAIT ASSOYIONS ASSOYIEZ ASSOYAIENT\n" +
                    "Indicatif futur simple : ASSIÉRAI ASSIÉRAS ASSIÉRA ASSIÉRONS ASSIÉREZ ASSIÉRONT ASSOIRAI ASSOIRAS ASSOIRA ASSOIRONS ASSOIREZ ASSOIRONT\n" +
                    "Indicatif passé simple : ASSIS ASSIT ASSÎMES ASSÎTES ASSIRENT\n" +
                    "Subjonctif présent : ASSEYE ASSEYES ASSEYIONS ASSEYIEZ ASSEYENT ASSOIE ASSOIES ASSOYIONS ASSOYIEZ ASSOIENT\n" +
                    "Subjonctif imparfait : ASSISSE ASSISSES ASSÎT ASSISSIONS ASSISSIEZ ASSISSENT\n" +
                    "Conditionnel présent : ASSIÉRAIS ASSIÉRAIT ASSIÉRIONS ASSIÉRIEZ ASSIÉRAIENT ASSOIRAIS ASSOIRAIT ASSOIRIONS ASSOIRIEZ ASSOIRAIENT\n" +
                    "Impératif : ASSIEDS ASSOIS ASSEYONS ASSOYONS ASSEYEZ ASSOYEZ\n" +
                    "Participe présent : ASSEYANT ASSOYANT\n" +
                    "Participe passé : ASSIS ASSISE ASSISES\n";

            return BuildAllConj("asseoir", rawConj);
        }

        /// <summary>
        /// Two spellings give a twelve-word future and a ten-word conditional. SURSOIS differs from
        /// SURSEOIR at the fifth letter, giving SURS.
        /// </summary>
        private static VerbConjugation build82Conj()
        {
            string rawConj =
                    "Infinitif : SURSEOIR\n" +
                    "Indicatif présent : SURSOIS SURSOIT SURSOYONS SURSOYEZ SURSOIENT\n" +
                    "Indicatif imparfait : SURSOYAIS SURSOYAIT SURSOYIONS SURSOYIEZ SURSOYAIENT\n" +
                    "Indicatif futur simple : SURSEOIRAI SURSEOIRAS SURSEOIRA SURSEOIRONS SURSEOIREZ SURSEOIRONT SURSOIRAI SURSOIRAS SURSOIRA SURSOIRONS SURSOIREZ SURSOIRONT\n" +
                    "Indicatif passé simple : SURSIS SURSIT SURSÎMES SURSÎTES SURSIRENT\n" +
                    "Subjonctif présent : SURSOIE SURSOIES SURSOYIONS SURSOYIEZ SURSOIENT\n" +
                    "Subjonctif imparfait : SURSISSE SURSISSES SURSÎT SURSISSIONS SURSISSIEZ SURSISSENT\n" +
                    "Conditionnel présent : SURSEOIRAIS SURSEOIRAIT SURSEOIRIONS SURSEOIRIEZ SURSEOIRAIENT SURSOIRAIS SURSOIRAIT SURSOIRIONS SURSOIRIEZ SURSOIRAIENT\n" +
                    "Impératif : SURSOIS SURSOYONS SURSOYEZ\n" +
                    "Participe présent : SURSOYANT\n" +
                    "Participe passé : SURSIS SURSISE SURSISES\n";

            return BuildAllConj("surseoir", rawConj);
        }

        /// <summary>
        /// Twelve-word future and ten-word conditional. CHERRAI and CHUS differ from CHOIR at the
        /// third letter, so the stem is CH.
        /// </summary>
        private static VerbConjugation build83Conj()
        {
            string rawConj =
                    "Infinitif : CHOIR\n" +
                    "Indicatif présent : CHOIS CHOIT CHOYONS CHOYEZ CHOIENT\n" +
                    "Indicatif imparfait : CHOYAIS CHOYAIT CHOYIONS CHOYIEZ CHOYAIENT\n" +
                    "Indicatif futur simple : CHOIRAI CHOIRAS CHOIRA CHOIRONS CHOIREZ CHOIRONT CHERRAI CHERRAS CHERRA CHERRONS CHERREZ CHERRONT\n" +
                    "Indicatif passé simple : CHUS CHUT CHÛMES CHÛTES CHURENT\n" +
                    "Subjonctif présent : CHOIE CHOIES CHOYIONS CHOYIEZ CHOIENT\n" +
                    "Subjonctif imparfait : CHUSSE CHUSSES CHÛT CHUSSIONS CHUSSIEZ CHUSSENT\n" +
                    "Conditionnel présent : CHOIRAIS CHOIRAIT CHOIRIONS CHOIRIEZ CHOIRAIENT CHERRAIS CHERRAIT CHERRIONS CHERRIEZ CHERRAIENT\n" +
                    "Impératif : CHOIS CHOYONS CHOYEZ\n" +
                    "Participe présent : CHOYANT\n" +
                    "Participe passé : CHU CHUS CHUE CHUES\n";

            return BuildAllConj("choir", rawConj);
        }

        /// <summary>
        /// The present has six words, the sixth being DÉCHET. BuildAllConj treats any six-word
        /// present as six separate entries and copies them in order. DÉCHU and DÉCHET differ from
        /// DÉCHOIR at the fifth letter, giving DÉCH.
        /// </summary>
        private static VerbConjugation build84Conj()
        {
            string rawConj =
                    "Infinitif : DÉCHOIR\n" +
                    "Indicatif présent : DÉCHOIS DÉCHOIT DÉCHOYONS DÉCHOYEZ DÉCHOIENT DÉCHET\n" +
                    "Indicatif imparfait : DÉCHOYAIS DÉCHOYAIT DÉCHOYIONS DÉCHOYIEZ DÉCHOYAIENT\n" +
                    "Indicatif futur simple : DÉCHOIRAI DÉCHOIRAS DÉCHOIRA DÉCHOIRONS DÉCHOIREZ DÉCHOIRONT DÉCHERRAI DÉCHERRAS DÉCHERRA DÉCHERRONS DÉCHERREZ DÉCHERRONT\n" +
                    "Indicatif passé simple : DÉCHUS DÉCHUT DÉCHÛMES DÉCHÛTES DÉCHURENT\n" +
                    "Subjonctif présent : DÉCHOIE DÉCHOIES DÉCHOYIONS DÉCHOYIEZ DÉCHOIENT\n" +
                    "Subjonctif imparfait : DÉCHUSSE DÉCHUSSES DÉCHÛT DÉCHUSSIONS DÉCHUSSIEZ DÉCHUSSENT\n" +
                    "Conditionnel présent : DÉCHOIRAIS DÉCHOIRAIT DÉCHOIRIONS DÉCHOIRIEZ DÉCHOIRAIENT DÉCHERRAIS DÉCHERRAIT DÉCHERRIONS DÉCHERRIEZ DÉCHERRAIENT\n" +
                    "Impératif : DÉCHOIS DÉCHOYONS DÉCHOYEZ\n" +
                    "Participe présent : DÉCHÉANT DÉCHOYANT\n" +
                    "Participe passé : DÉCHU DÉCHUS DÉCHUE DÉCHUES\n";

            return BuildAllConj("déchoir", rawConj);
        }

        /// <summary>
        /// Four-word present, imperfect, future and conditional lines, two-word passé simple and
        /// subjunctives, and no imperative. The two-word passé simple and subjonctif présent each
        /// gain a repeated first word (ÉCHUT twice; ÉCHOIE, ÉCHOIENT, ÉCHOIE), while the imperfect
        /// subjunctive is copied as is. ÉCHET gives the stem ÉCH.
        /// </summary>
        private static VerbConjugation build85Conj()
        {
            string rawConj =
                    "Infinitif : ÉCHOIR\n" +
                    "Indicatif présent : ÉCHOIT ÉCHET ÉCHOIENT ÉCHÉENT\n" +
                    "Indicatif imparfait : ÉCHOYAIT ÉCHÉAIT ÉCHOYAIENT ÉCHÉAIENT\n" +
                    "Indicatif futur simple : ÉCHOIRA ÉCHERRA ÉCHOIRONT ÉCHERRONT\n" +
                    "Indicatif passé simple : ÉCHUT ÉCHURENT\n" +
                    "Subjonctif présent : ÉCHOIE ÉCHOIENT\n" +
                    "Subjonctif imparfait : ÉCHÛT ÉCHUSSENT\n" +
                    "Conditionnel présent : ÉCHOIRAIT ÉCHERRAIT ÉCHOIRAIENT ÉCHERRAIENT\n" +
                    "Participe présent : ÉCHÉANT ÉCHOYANT\n" +
                    "Participe passé : ÉCHU ÉCHUS ÉCHUE ÉCHUES\n";

            return BuildAllConj("échoir", rawConj);
        }

        /// <summary>
        /// ÉMEUS differs from ÉMOUVOIR at the third letter, giving ÉM.
        /// </summary>
        private static VerbConjugation build86Conj()
        {
            string rawConj =
                    "Infinitif : ÉMOUVOIR\n" +
                    "Indicatif présent : ÉMEUS ÉMEUT ÉMOUVONS ÉMOUVEZ ÉMEUVENT\n" +
                    "Indicatif imparfait : ÉMOUVAIS ÉMOUVAIT ÉMOUVIONS ÉMOUVIEZ ÉMOUVAIENT\n" +
                    "Indicatif futur simple : ÉMOUVRAI ÉMOUVRAS ÉMOUVRA ÉMOUVRONS ÉMOUVREZ ÉMOUVRONT\n" +
                    "Indicatif passé simple : ÉMUS ÉMUT ÉMÛMES ÉMÛTES ÉMURENT\n" +
                    "Subjonctif présent : ÉMEUVE ÉMEUVES ÉMOUVIONS ÉMOUVIEZ ÉMEUVENT\n" +
                    "Subjonctif imparfait : ÉMUSSE ÉMUSSES ÉMÛT ÉMUSSIONS ÉMUSSIEZ ÉMUSSENT\n" +
                    "Conditionnel présent : ÉMOUVRAIS ÉMOUVRAIT ÉMOUVRIONS ÉMOUVRIEZ ÉMOUVRAIENT\n" +
                    "Impératif : ÉMEUS ÉMOUVONS ÉMOUVEZ\n" +
                    "Participe présent : ÉMOUVANT\n" +
                    "Participe passé : ÉMU ÉMUS ÉMUE ÉMUES\n";

            return BuildAllConj("émouvoir", rawConj);
        }

        /// <summary>
        /// TENDS differs from TENDRE at the fifth letter, giving TEND; TENDRAI becomes RAI.
        /// </summary>
        private static VerbConjugation build90Conj()
        {
            string rawConj =
                    "Infinitif : TENDRE\n" +
                    "Indicatif présent : TENDS TEND TENDONS TENDEZ TENDENT\n" +
                    "Indicatif imparfait : TENDAIS TENDAIT TENDIONS TENDIEZ TENDAIENT\n" +
                    "Indicatif futur simple : TENDRAI TENDRAS TENDRA TENDRONS TENDREZ TENDRONT\n" +
                    "Indicatif passé simple : TENDIS TENDIT TENDÎMES TENDÎTES TENDIRENT\n" +
                    "Subjonctif présent : TENDE TENDES TENDIONS TENDIEZ TENDENT\n" +
                    "Subjonctif imparfait : TENDISSE TENDISSES TENDÎT TENDISSIONS TENDISSIEZ TENDISSENT\n" +
                    "Conditionnel présent : TENDRAIS TENDRAIT TENDRIONS TENDRIEZ TENDRAIENT\n" +
                    "Impératif : TENDS TENDONS TENDEZ\n" +
                    "Participe présent : TENDANT\n" +
                    "Participe passé : TENDU TENDUS TENDUE TENDUES\n";

            return BuildAllConj("tendre", rawConj);
        }

        /// <summary>
        /// PRENONS cuts the prefix to PREN and PRIS cuts it to PR, so the stem is two letters. The
        /// past participle has three words, PRIS, PRISE and PRISES.
        /// </summary>
        private static VerbConjugation build91Conj()
        {
            string rawConj =
                    "Infinitif : PRENDRE\n" +
                    "Indicatif présent : PRENDS PREND PRENONS PRENEZ PRENNENT\n" +
                    "Indicatif imparfait : PRENAIS PRENAIT PRENIONS PRENIEZ PRENAIENT\n" +
                    "Indicatif futur simple : PRENDRAI PRENDRAS PRENDRA PRENDRONS PRENDREZ PRENDRONT\n" +
                    "Indicatif passé simple : PRIS PRIT PRÎMES PRÎTES PRIRENT\n" +
                    "Subjonctif présent : PRENNE PRENNES PRENIONS PRENIEZ PRENNENT\n" +
                    "Subjonctif imparfait : PRISSE PRISSES PRÎT PRISSIONS PRISSIEZ PRISSENT\n" +
                    "Conditionnel présent : PRENDRAIS PRENDRAIT PRENDRIONS PRENDRIEZ PRENDRAIENT\n" +
                    "Impératif : PRENDS PRENONS PRENEZ\n" +
                    "Participe présent : PRENANT\n" +
                    "Participe passé : PRIS PRISE PRISES\n";

            return BuildAllConj("prendre", rawConj);
        }

        /// <summary>
        /// PEIGNONS differs from PEINDRE at the fourth letter, so the stem is PEI, followed by
        /// endings such as NS and GNONS.
        /// </summary>
        private static VerbConjugation build92Conj()
        {
            string rawConj =
                    "Infinitif : PEINDRE\n" +
                    "Indicatif présent : PEINS PEINT PEIGNONS PEIGNEZ PEIGNENT\n" +
                    "Indicatif imparfait : PEIGNAIS PEIGNAIT PEIGNIONS PEIGNIEZ PEIGNAIENT\n" +
                    "Indicatif futur simple : PEINDRAI PEINDRAS PEINDRA PEINDRONS PEINDREZ PEINDRONT\n" +
                    "Indicatif passé simple : PEIGNIS PEIGNIT PEIGNÎMES PEIGNÎTES PEIGNIRENT\n" +
                    "Subjonctif présent : PEIGNE PEIGNES PEIGNIONS PEIGNIEZ PEIGNENT\n" +
                    "Subjonctif imparfait : PEIGNISSE PEIGNISSES PEIGNÎT PEIGNISSIONS PEIGNISSIEZ PEIGNISSENT\n" +
                    "Conditionnel présent : PEINDRAIS PEINDRAIT PEINDRIONS PEINDRIEZ PEINDRAIENT\n" +
                    "Impératif : PEINS PEIGNONS PEIGNEZ\n" +
                    "Participe présent : PEIGNANT\n" +
                    "Participe passé : PEINT PEINTS PEINTE PEINTES\n";

            return BuildAllConj("peindre", rawConj);
        }

        /// <summary>
        /// JOIGNONS differs from JOINDRE at the fourth letter, giving JOI.
        /// </summary>
        private static VerbConjugation build93Conj()
        {
            string rawConj =
                    "Infinitif : JOINDRE\n" +
                    "Indicatif présent : JOINS JOINT JOIGNONS JOIGNEZ JOIGNENT\n" +
                    "Indicatif imparfait : JOIGNAIS JOIGNAIT JOIGNIONS JOIGNIEZ JOIGNAIENT\n" +
                    "Indicatif futur simple : JOINDRAI JOINDRAS JOINDRA JOINDRONS JOINDREZ JOINDRONT\n" +
                    "Indicatif passé simple : JOIGNIS JOIGNIT JOIGNÎMES JOIGNÎTES JOIGNIRENT\n" +
                    "Subjonctif présent : JOIGNE JOIGNES JOIGNIONS JOIGNIEZ JOIGNENT\n" +
                    "Subjonctif imparfait : JOIGNISSE JOIGNISSES JOIGNÎT JOIGNISSIONS JOIGNISSIEZ JOIGNISSENT\n" +
                    "Conditionnel présent : JOINDRAIS JOINDRAIT JOINDRIONS JOINDRIEZ JOINDRAIENT\n" +
                    "Impératif : JOINS JOIGNONS JOIGNEZ\n" +
                    "Participe présent : JOIGNANT\n" +
                    "Participe passé : JOINT JOINTS JOINTE JOINTES\n";

            return BuildAllConj("joindre", rawConj);
        }

        /// <summary>
        /// PLAIGNONS differs from PLAINDRE at the fifth letter, giving PLAI.
        /// </summary>
        private static VerbConjugation build94Conj()
        {
            string rawConj =
                    "Infinitif : PLAINDRE\n" +
                    "Indicatif présent : PLAINS PLAINT PLAIGNONS PLAIGNEZ PLAIGNENT\n" +
                    "Indicatif imparfait : PLAIGNAIS PLAIGNAIT PLAIGNIONS PLAIGNIEZ PLAIGNAIENT\n" +
                    "Indicatif futur simple : PLAINDRAI PLAINDRAS PLAINDRA PLAINDRONS PLAINDREZ PLAINDRONT\n" +
                    "Indicatif passé simple : PLAIGNIS PLAIGNIT PLAIGNÎMES PLAIGNÎTES PLAIGNIRENT\n" +
                    "Subjonctif présent : PLAIGNE PLAIGNES PLAIGNIONS PLAIGNIEZ PLAIGNENT\n" +
                    "Subjonctif imparfait : PLAIGNISSE PLAIGNISSES PLAIGNÎT PLAIGNISSIONS PLAIGNISSIEZ PLAIGNISSENT\n" +
                    "Conditionnel présent : PLAINDRAIS PLAINDRAIT PLAINDRIONS PLAINDRIEZ PLAINDRAIENT\n" +
                    "Impératif : PLAINS PLAIGNONS PLAIGNEZ\n" +
                    "Participe présent : PLAIGNANT\n" +
                    "Participe passé : PLAINT PLAINTS PLAINTE PLAINTES\n";

            return BuildAllConj("plaindre", rawConj);
        }

        /// <summary>
        /// The past participle line has nine words, RÉSOLU… and RÉSOU… forms, copied in order by
        /// the deepest branch of the cascade. RÉSOLUS differs from RÉSOUDRE at the fifth letter,
        /// giving RÉSO.
        /// </summary>
        private static VerbConjugation build95Conj()
        {
            string rawConj =
                    "Infinitif : RÉSOUDRE\n" +
                    "Indicatif présent : RÉSOUS RÉSOUT RÉSOLVONS RÉSOLVEZ RÉSOLVENT\n" +
                    "Indicatif imparfait : RÉSOLVAIS RÉSOLVAIT RÉSOLVIONS RÉSOLVIEZ RÉSOLVAIENT\n" +
                    "Indicatif futur simple : RÉSOUDRAI RÉSOUDRAS RÉSOUDRA RÉSOUDRONS RÉSOUDREZ RÉSOUDRONT\n" +
                    "Indicatif passé simple : RÉSOLUS RÉSOLUT RÉSOLÛMES RÉSOLÛTES RÉSOLURENT\n" +
                    "Subjonctif présent : RÉSOLVE RÉSOLVES RÉSOLVIONS RÉSOLVIEZ RÉSOLVENT\n" +
                    "Subjonctif imparfait : RÉSOLUSSE RÉSOLUSSES RÉSOLÛT RÉSOLUSSIONS RÉSOLUSSIEZ RÉSOLUSSENT\n" +
                    "Conditionnel présent : RÉSOUDRAIS RÉSOUDRAIT RÉSOUDRIONS RÉSOUDRIEZ RÉSOUDRAIENT\n" +
                    "Impératif : RÉSOUS RÉSOLVONS RÉSOLVEZ\n" +
                    "Participe présent : RÉSOLVANT\n" +
                    "Participe passé : RÉSOLU RÉSOLUS RÉSOLUE RÉSOLUES RÉSOUS RÉSOUT RÉSOUTS RÉSOUTE RÉSOUTES\n";

            return BuildAllConj("résoudre", rawConj);
        }

        /// <summary>
        /// Five past participle words, copied in order. ABSOLVONS differs from ABSOUDRE at the
        /// fifth letter, giving ABSO.
        /// </summary>
        private static VerbConjugation build96Conj()
        {
            string rawConj =
                    "Infinitif : ABSOUDRE\n" +
                    "Indicatif présent : ABSOUS ABSOUT ABSOLVONS ABSOLVEZ ABSOLVENT\n" +
                    "Indicatif imparfait : ABSOLVAIS ABSOLVAIT ABSOLVIONS ABSOLVIEZ ABSOLVAIENT\n" +
                    "Indicatif futur simple : ABSOUDRAI ABSOUDRAS ABSOUDRA ABSOUDRONS ABSOUDREZ ABSOUDRONT\n" +
                    "Indicatif passé simple : ABSOLUS ABSOLUT ABSOLÛMES ABSOLÛTES ABSOLURENT\n" +
                    "Subjonctif présent : ABSOLVE ABSOLVES ABSOLVIONS ABSOLVIEZ ABSOLVENT\n" +
                    "Subjonctif imparfait : ABSOLUSSE ABSOLUSSES ABSOLÛT ABSOLUSSIONS ABSOLUSSIEZ ABSOLUSSENT\n" +
                    "Conditionnel présent : ABSOUDRAIS ABSOUDRAIT ABSOUDRIONS ABSOUDRIEZ ABSOUDRAIENT\n" +
                    "Impératif : ABSOUS ABSOLVONS ABSOLVEZ\n" +
                    "Participe présent : ABSOLVANT\n" +
                    "Participe passé : ABSOUS ABSOUT ABSOUTE ABSOUTS ABSOUTES\n";

            return BuildAllConj("absoudre", rawConj);
        }

        /// <summary>
        /// COUSONS differs from COUDRE at the fourth letter, giving COU.
        /// </summary>
        private static VerbConjugation build97Conj()
        {
            string rawConj =
                    "Infinitif : COUDRE\n" +
                    "Indicatif présent : COUDS COUD COUSONS COUSEZ COUSENT\n" +
                    "Indicatif imparfait : COUSAIS COUSAIT COUSIONS COUSIEZ COUSAIENT\n" +
                    "Indicatif futur simple : COUDRAI COUDRAS COUDRA COUDRONS COUDREZ COUDRONT\n" +
                    "Indicatif passé simple : COUSIS COUSIT COUSÎMES COUSÎTES COUSIRENT\n" +
                    "Subjonctif présent : COUSE COUSES COUSIONS COUSIEZ COUSENT\n" +
                    "Subjonctif imparfait : COUSISSE COUSISSES COUSÎT COUSISSIONS COUSISSIEZ COUSISSENT\n" +
                    "Conditionnel présent : COUDRAIS COUDRAIT COUDRIONS COUDRIEZ COUDRAIENT\n" +
                    "Impératif : COUDS COUSONS COUSEZ\n" +
                    "Participe présent : COUSANT\n" +
                    "Participe passé : COUSU COUSUS COUSUE COUSUES\n";

            return BuildAllConj("coudre", rawConj);
        }

        /// <summary>
        /// MOULONS differs from MOUDRE at the fourth letter, giving MOU.
        /// </summary>
        private static VerbConjugation build98Conj()
        {
            string rawConj =
                    "Infinitif : MOUDRE\n" +
                    "Indicatif présent : MOUDS MOUD MOULONS MOULEZ MOULENT\n" +
                    "Indicatif imparfait : MOULAIS MOULAIT MOULIONS MOULIEZ MOULAIENT\n" +
                    "Indicatif futur simple : MOUDRAI MOUDRAS MOUDRA MOUDRONS MOUDREZ MOUDRONT\n" +
                    "Indicatif passé simple : MOULUS MOULUT MOULÛMES MOULÛTES MOULURENT\n" +
                    "Subjonctif présent : MOULE MOULES MOULIONS MOULIEZ MOULENT\n" +
                    "Subjonctif imparfait : MOULUSSE MOULUSSES MOULÛT MOULUSSIONS MOULUSSIEZ MOULUSSENT\n" +
                    "Conditionnel présent : MOUDRAIS MOUDRAIT MOUDRIONS MOUDRIEZ MOUDRAIENT\n" +
                    "Impératif : MOUDS MOULONS MOULEZ\n" +
                    "Participe présent : MOULANT\n" +
                    "Participe passé : MOULU MOULUS MOULUE MOULUES\n";

            return BuildAllConj("moudre", rawConj);
        }

        /// <summary>
        /// BATS differs from BATTRE at the fourth letter, giving BAT, so BATTONS becomes TONS.
        /// </summary>
        private static VerbConjugation build100Conj()
        {
            string rawConj =
                    "Infinitif : BATTRE\n" +
                    "Indicatif présent : BATS BAT BATTONS BATTEZ BATTENT\n" +
                    "Indicatif imparfait : BATTAIS BATTAIT BATTIONS BATTIEZ BATTAIENT\n" +
                    "Indicatif futur simple : BATTRAI BATTRAS BATTRA BATTRONS BATTREZ BATTRONT\n" +
                    "Indicatif passé simple : BATTIS BATTIT BATTÎMES BATTÎTES BATTIRENT\n" +
                    "Subjonctif présent : BATTE BATTES BATTIONS BATTIEZ BATTENT\n" +
                    "Subjonctif imparfait : BATTISSE BATTISSES BATTÎT BATTISSIONS BATTISSIEZ BATTISSENT\n" +
                    "Conditionnel présent : BATTRAIS BATTRAIT BATTRIONS BATTRIEZ BATTRAIENT\n" +
                    "Impératif : BATS BATTONS BATTEZ\n" +
                    "Participe présent : BATTANT\n" +
                    "Participe passé : BATTU BATTUS BATTUE BATTUES\n";

            return BuildAllConj("battre", rawConj);
        }

        /// <summary>
        /// MIS differs from METTRE at the second letter, so the stem is M; the past participle has
        /// three words.
        /// </summary>
        private static VerbConjugation build101Conj()
        {
            string rawConj =
                    "Infinitif : METTRE\n" +
                    "Indicatif présent : METS MET METTONS METTEZ METTENT\n" +
                    "Indicatif imparfait : METTAIS METTAIT METTIONS METTIEZ METTAIENT\n" +
                    "Indicatif futur simple : METTRAI METTRAS METTRA METTRONS METTREZ METTRONT\n" +
                    "Indicatif passé simple : MIS MIT MÎMES MÎTES MIRENT\n" +
                    "Subjonctif présent : METTE METTES METTIONS METTIEZ METTENT\n" +
                    "Subjonctif imparfait : MISSE MISSES MÎT MISSIONS MISSIEZ MISSENT\n" +
                    "Conditionnel présent : METTRAIS METTRAIT METTRIONS METTRIEZ METTRAIENT\n" +
                    "Impératif : METS METTONS METTEZ\n" +
                    "Participe présent : METTANT\n" +
                    "Participe passé : MIS MISE MISES\n";

            return BuildAllConj("mettre", rawConj);
        }

        /// <summary>
        /// PARUS differs from PARAÎTRE at the fourth letter, giving PAR.
        /// </summary>
        private static VerbConjugation build102Conj()
        {
            string rawConj =
                    "Infinitif : PARAÎTRE\n" +
                    "Indicatif présent : PARAIS PARAÎT PARAISSONS PARAISSEZ PARAISSENT\n" +
                    "Indicatif imparfait : PARAISSAIS PARAISSAIT PARAISSIONS PARAISSIEZ PARAISSAIENT\n" +
                    "Indicatif futur simple : PARAÎTRAI PARAÎTRAS PARAÎTRA PARAÎTRONS PARAÎTREZ PARAÎTRONT\n" +
                    "Indicatif passé simple : PARUS PARUT PARÛMES PARÛTES PARURENT\n" +
                    "Subjonctif présent : PARAISSE PARAISSES PARAISSIONS PARAISSIEZ PARAISSENT\n" +
                    "Subjonctif imparfait : PARUSSE PARUSSES PARÛT PARUSSIONS PARUSSIEZ PARUSSENT\n" +
                    "Conditionnel présent : PARAÎTRAIS PARAÎTRAIT PARAÎTRIONS PARAÎTRIEZ PARAÎTRAIENT\n" +
                    "Impératif : PARAIS PARAISSONS PARAISSEZ\n" +
                    "Participe présent : PARAISSANT\n" +
                    "Participe passé : PARU PARUS PARUE PARUES\n";

            return BuildAllConj("paraître", rawConj);
        }

        /// <summary>
        /// NÉ differs from NAÎTRE at the second letter, so the stem is N.
        /// </summary>
        private static VerbConjugation build103Conj()
        {
            string rawConj =
                    "Infinitif : NAÎTRE\n" +
                    "Indicatif présent : NAIS NAÎT NAISSONS NAISSEZ NAISSENT\n" +
                    "Indicatif imparfait : NAISSAIS NAISSAIT NAISSIONS NAISSIEZ NAISSAIENT\n" +
                    "Indicatif futur simple : NAÎTRAI NAÎTRAS NAÎTRA NAÎTRONS NAÎTREZ NAÎTRONT\n" +
                    "Indicatif passé simple : NAQUIS NAQUIT NAQUÎMES NAQUÎTES NAQUIRENT\n" +
                    "Subjonctif présent : NAISSE NAISSES NAISSIONS NAISSIEZ NAISSENT\n" +
                    "Subjonctif imparfait : NAQUISSE NAQUISSES NAQUÎT NAQUISSIONS NAQUISSIEZ NAQUISSENT\n" +
                    "Conditionnel présent : NAÎTRAIS NAÎTRAIT NAÎTRIONS NAÎTRIEZ NAÎTRAIENT\n" +
                    "Impératif : NAIS NAISSONS NAISSEZ\n" +
                    "Participe présent : NAISSANT\n" +
                    "Participe passé : NÉ NÉS NÉE NÉES\n";

            return BuildAllConj("naître", rawConj);
        }

        /// <summary>
        /// There are no passé simple or subjonctif imparfait lines; BuildAllConj finds neither
        /// label and leaves those lists empty without consuming a line. PU differs from PAÎTRE at
        /// the second letter, so the stem is P.
        /// </summary>
        private static VerbConjugation build104Conj()
        {
            string rawConj =
                    "Infinitif : PAÎTRE\n" +
                    "Indicatif présent : PAIS PAÎT PAISSONS PAISSEZ PAISSENT\n" +
                    "Indicatif imparfait : PAISSAIS PAISSAIT PAISSIONS PAISSIEZ PAISSAIENT\n" +
                    "Indicatif futur simple : PAÎTRAI PAÎTRAS PAÎTRA PAÎTRONS PAÎTREZ PAÎTRONT\n" +
                    "Subjonctif présent : PAISSE PAISSES PAISSIONS PAISSIEZ PAISSENT\n" +
                    "Conditionnel présent : PAÎTRAIS PAÎTRAIT PAÎTRIONS PAÎTRIEZ PAÎTRAIENT\n" +
                    "Impératif : PAIS PAISSONS PAISSEZ\n" +
                    "Participe présent : PAISSANT\n" +
                    "Participe passé : PU\n";

            return BuildAllConj("paître", rawConj);
        }

        /// <summary>
        /// CRUS and CRÛS differ from CROÎTRE at the third letter, giving CR.
        /// </summary>
        private static VerbConjugation build106Conj()
        {
            string rawConj =
                    "Infinitif : CROÎTRE\n" +
                    "Indicatif présent : CROÎS CROÎT CROISSONS CROISSEZ CROISSENT\n" +
                    "Indicatif imparfait : CROISSAIS CROISSAIT CROISSIONS CROISSIEZ CROISSAIENT\n" +
                    "Indicatif futur simple : CROÎTRAI CROÎTRAS CROÎTRA CROÎTRONS CROÎTREZ CROÎTRONT\n" +
                    "Indicatif passé simple : CRÛS CRÛT CRÛMES CRÛTES CRÛRENT\n" +
                    "Subjonctif présent : CROISSE CROISSES CROISSIONS CROISSIEZ CROISSENT\n" +
                    "Subjonctif imparfait : CRÛSSE CRÛSSES CRÛT CRÛSSIONS CRÛSSIEZ CRÛSSENT\n" +
                    "Conditionnel présent : CROÎTRAIS CROÎTRAIT CROÎTRIONS CROÎTRIEZ CROÎTRAIENT\n" +
                    "Impératif : CROÎS CROISSONS CROISSEZ\n" +
                    "Participe présent : CROISSANT\n" +
                    "Participe passé : CRÛ CRUS CRUE CRUES\n";

            return BuildAllConj("croître", rawConj);
        }

        /// <summary>
        /// ACCRUS differs from ACCROÎTRE at the fifth letter, giving ACCR.
        /// </summary>
        private static VerbConjugation build107Conj()
        {
            string rawConj =
                    "Infinitif : ACCROÎTRE\n" +
                    "Indicatif présent : ACCROIS ACCROÎT ACCROISSONS ACCROISSEZ ACCROISSENT\n" +
                    "Indicatif imparfait : ACCROISSAIS ACCROISSAIT ACCROISSIONS ACCROISSIEZ ACCROISSAIENT\n" +
                    "Indicatif futur simple : ACCROÎTRAI ACCROÎTRAS ACCROÎTRA ACCROÎTRONS ACCROÎTREZ ACCROÎTRONT\n" +
                    "Indicatif passé simple : ACCRUS ACCRUT ACCRÛMES ACCRÛTES ACCRURENT\n" +
                    "Subjonctif présent : ACCROISSE ACCROISSES ACCROISSIONS ACCROISSIEZ ACCROISSENT\n" +
                    "Subjonctif imparfait : ACCRUSSE ACCRUSSES ACCRÛT ACCRUSSIONS ACCRUSSIEZ ACCRUSSENT\n" +
                    "Conditionnel présent : ACCROÎTRAIS ACCROÎTRAIT ACCROÎTRIONS ACCROÎTRIEZ ACCROÎTRAIENT\n" +
                    "Impératif : ACCROIS ACCROISSONS ACCROISSEZ\n" +
                    "Participe présent : ACCROISSANT\n" +
                    "Participe passé : ACCRU ACCRUS ACCRUE ACCRUES\n";

            return BuildAllConj("accroître", rawConj);
        }

        /// <summary>
        /// EMBATS and EMBATONS differ from EMBATRE at the sixth letter, giving EMBAT.
        /// </summary>
        private static VerbConjugation build108Conj()
        {
            string rawConj =
                    "Infinitif : EMBATRE\n" +
                    "Indicatif présent : EMBATS EMBAT EMBATONS EMBATEZ EMBATENT\n" +
                    "Indicatif imparfait : EMBATAIS EMBATAIT EMBATIONS EMBATIEZ EMBATAIENT\n" +
                    "Indicatif futur simple : EMBATRAI EMBATRAS EMBATRA EMBATRONS EMBATREZ EMBATRONT\n" +
                    "Indicatif passé simple : EMBATIS EMBATIT EMBATÎMES EMBATÎTES EMBATIRENT\n" +
                    "Subjonctif présent : EMBATE EMBATES EMBATIONS EMBATIEZ EMBATENT\n" +
                    "Subjonctif imparfait : EMBATISSE EMBATISSES EMBATÎT EMBATISSIONS EMBATISSIEZ EMBATISSENT\n" +
                    "Conditionnel présent : EMBATRAIS EMBATRAIT EMBATRIONS EMBATRIEZ EMBATRAIENT\n" +
                    "Impératif : EMBATS EMBATONS EMBATEZ\n" +
                    "Participe présent : EMBATANT\n" +
                    "Participe passé : EMBATU EMBATUS EMBATUE EMBATUES\n";

            return BuildAllConj("embatre", rawConj);
        }

        /// <summary>
        /// FOUS differs from FOUTRE at the fourth letter, giving FOU.
        /// </summary>
        private static VerbConjugation build109Conj()
        {
            string rawConj =
                    "Infinitif : FOUTRE\n" +
                    "Indicatif présent : FOUS FOUT FOUTONS FOUTEZ FOUTENT\n" +
                    "Indicatif imparfait : FOUTAIS FOUTAIT FOUTIONS FOUTIEZ FOUTAIENT\n" +
                    "Indicatif futur simple : FOUTRAI FOUTRAS FOUTRA FOUTRONS FOUTREZ FOUTRONT\n" +
                    "Indicatif passé simple : FOUTIS FOUTIT FOUTÎMES FOUTÎTES FOUTIRENT\n" +
                    "Subjonctif présent : FOUTE FOUTES FOUTIONS FOUTIEZ FOUTENT\n" +
                    "Subjonctif imparfait : FOUTISSE FOUTISSES FOUTÎT FOUTISSIONS FOUTISSIEZ FOUTISSENT\n" +
                    "Conditionnel présent : FOUTRAIS FOUTRAIT FOUTRIONS FOUTRIEZ FOUTRAIENT\n" +
                    "Impératif : FOUS FOUTONS FOUTEZ\n" +
                    "Participe présent : FOUTANT\n" +
                    "Participe passé : FOUTU FOUTUS FOUTUE FOUTUES\n";

            return BuildAllConj("foutre", rawConj);
        }

        /// <summary>
        /// Four-form lines with a two-word imperative. ENTREBAT is only eight letters, so
        /// getFixedWordLength caps the stem at eight with Math.Min, and that form is stored as an
        /// empty ending.
        /// </summary>
        private static VerbConjugation build110Conj()
        {
            string rawConj =
                    "Infinitif : ENTREBATTRE\n" +
                    "Indicatif présent : ENTREBAT ENTREBATTONS ENTREBATTEZ ENTREBATTENT\n" +
                    "Indicatif imparfait : ENTREBATTAIT ENTREBATTIONS ENTREBATTIEZ ENTREBATTAIENT\n" +
                    "Indicatif futur simple : ENTREBATTRA ENTREBATTRONS ENTREBATTREZ ENTREBATTRONT\n" +
                    "Indicatif passé simple : ENTREBATTIT ENTREBATTÎMES ENTREBATTÎTES ENTREBATTIRENT\n" +
                    "Subjonctif présent : ENTREBATTE ENTREBATTIONS ENTREBATTIEZ ENTREBATTENT\n" +
                    "Subjonctif imparfait : ENTREBATTÎT ENTREBATTISSIONS ENTREBATTISSIEZ ENTREBATTISSENT\n" +
                    "Conditionnel présent : ENTREBATTRAIT ENTREBATTRIONS ENTREBATTRIEZ ENTREBATTRAIENT\n" +
                    "Impératif : ENTREBATTONS ENTREBATTEZ\n" +
                    "Participe présent : ENTREBATTANT\n" +
                    "Participe passé : ENTREBATTU ENTREBATTUS ENTREBATTUE ENTREBATTUES\n";

            return BuildAllConj("entrebattre", rawConj);
        }

        /// <summary>
        /// Four-form lines. ENTREDÉTRUIT and ENTREDÉTRUISONS differ from ENTREDÉTRUIRE at the
        /// twelfth letter, giving an eleven-letter stem.
        /// </summary>
        private static VerbConjugation build111Conj()
        {
            string rawConj =
                    "Infinitif : ENTREDÉTRUIRE\n" +
                    "Indicatif présent : ENTREDÉTRUIT ENTREDÉTRUISONS ENTREDÉTRUISEZ ENTREDÉTRUISENT\n" +
                    "Indicatif imparfait : ENTREDÉTRUISAIT ENTREDÉTRUISIONS ENTREDÉTRUISIEZ ENTREDÉTRUISAIENT\n" +
                    "Indicatif futur simple : ENTREDÉTRUIRA ENTREDÉTRUIRONS ENTREDÉTRUIREZ ENTREDÉTRUIRONT\n" +
                    "Indicatif passé simple : ENTREDÉTRUISIT ENTREDÉTRUISÎMES ENTREDÉTRUISÎTES ENTREDÉTRUISIRENT\n" +
                    "Subjonctif présent : ENTREDÉTRUISE ENTREDÉTRUISIONS ENTREDÉTRUISIEZ ENTREDÉTRUISENT\n" +
                    "Subjonctif imparfait : ENTREDÉTRUISÎT ENTREDÉTRUISISSIONS ENTREDÉTRUISISSIEZ ENTREDÉTRUISISSENT\n" +
                    "Conditionnel présent : ENTREDÉTRUIRAIT ENTREDÉTRUIRIONS ENTREDÉTRUIRIEZ ENTREDÉTRUIRAIENT\n" +
                    "Impératif : ENTREDÉTRUISONS ENTREDÉTRUISEZ\n" +
                    "Participe présent : ENTREDÉTRUISANT\n" +
                    "Participe passé : ENTREDÉTRUIT ENTREDÉTRUITS ENTREDÉTRUITE ENTREDÉTRUITES\n";

            return BuildAllConj("entredétruire", rawConj);
        }

        /// <summary>
        /// Four-form lines. The one-word past participle ENTRENUI is eight letters, which sets the
        /// stem length to eight and leaves that participle an empty ending.
        /// </summary>
        private static VerbConjugation build112Conj()
        {
            string rawConj =
                    "Infinitif : ENTRENUIRE\n" +
                    "Indicatif présent : ENTRENUIT ENTRENUISONS ENTRENUISEZ ENTRENUISENT\n" +
                    "Indicatif imparfait : ENTRENUISAIT ENTRENUISIONS ENTRENUISIEZ ENTRENUISAIENT\n" +
                    "Indicatif futur simple : ENTRENUIRA ENTRENUIRONS ENTRENUIREZ ENTRENUIRONT\n" +
                    "Indicatif passé simple : ENTRENUISIT ENTRENUISÎMES ENTRENUISÎTES ENTRENUISIRENT\n" +
                    "Subjonctif présent : ENTRENUISE ENTRENUISIONS ENTRENUISIEZ ENTRENUISENT\n" +
                    "Subjonctif imparfait : ENTRENUISÎT ENTRENUISISSIONS ENTRENUISISSIEZ ENTRENUISISSENT\n" +
                    "Conditionnel présent : ENTRENUIRAIT ENTRENUIRIONS ENTRENUIRIEZ ENTRENUIRAIENT\n" +
                    "Impératif : ENTRENUISONS ENTRENUISEZ\n" +
                    "Participe présent : ENTRENUISANT\n" +
                    "Participe passé : ENTRENUI\n";

            return BuildAllConj("entrenuire", rawConj);
        }

        private static VerbConjugation build113Conj()
        {
            string rawConj =
                    "Infinitif : ENTREHAÏR\n" +
                    "Indicatif présent : ENTREHAIT ENTREHAÏSSONS ENTREHAÏSSEZ ENTREHAÏSSENT\n" +
                    "Indicatif imparfait : ENTREHAÏSSAIT ENTREHAÏSSIONS ENTREHAÏSSIEZ ENTREHAÏSSAIENT\n" +
                    "Indicatif futur simple : ENTREHAÏRA ENTREHAÏRONS ENTREHAÏREZ ENTREHAÏRONT\n" +
                    "Indicatif passé simple : ENTREHAÏT ENTREHAÏMES ENTREHAÏTES ENTREHAÏRENT\n" +
                    "Subjonctif présent : ENTREHAÏSSE ENTREHAÏSSIONS ENTREHAÏSSIEZ ENTREHAÏSSENT\n" +
                    "Subjonctif imparfait : ENTREHAÏT ENTREHAÏSSIONS ENTREHAÏSSIEZ ENTREHAÏSSENT\n" +
                    "Conditionnel présent : ENTREHAÏRAIT ENTREHAÏRIONS ENTREHAÏRIEZ ENTREHAÏRAIENT\n" +
                    "Impératif : ENTREHAIS ENTREHAÏSSONS ENTREHAÏSSEZ\n" +
                    "Participe présent : ENTREHAÏSSANT\n" +
                    "Participe passé : ENTREHAÏ ENTREHAÏS ENTREHAÏE ENTREHAÏES\n";

            return BuildAllConj("entrehaïr", rawConj);
        }

        /// <summary>
        /// ROMPS differs from ROMPRE at the fifth letter, giving ROMP.
        /// </summary>
        private static VerbConjugation build120Conj()
        {
            string rawConj =
                    "Infinitif : ROMPRE\n" +
                    "Indicatif présent : ROMPS ROMPT ROMPONS ROMPEZ ROMPENT\n" +
                    "Indicatif imparfait : ROMPAIS ROMPAIT ROMPIONS ROMPIEZ ROMPAIENT\n" +
                    "Indicatif futur simple : ROMPRAI ROMPRAS ROMPRA ROMPRONS ROMPREZ ROMPRONT\n" +
                    "Indicatif passé simple : ROMPIS ROMPIT ROMPÎMES ROMPÎTES ROMPIRENT\n" +
                    "Subjonctif présent : ROMPE ROMPES ROMPIONS ROMPIEZ ROMPENT\n" +
                    "Subjonctif imparfait : ROMPISSE ROMPISSES ROMPÎT ROMPISSIONS ROMPISSIEZ ROMPISSENT\n" +
                    "Conditionnel présent : ROMPRAIS ROMPRAIT ROMPRIONS ROMPRIEZ ROMPRAIENT\n" +
                    "Impératif : ROMPS ROMPONS ROMPEZ\n" +
                    "Participe présent : ROMPANT\n" +
                    "Participe passé : ROMPU ROMPUS ROMPUE ROMPUES\n";

            return BuildAllConj("rompre", rawConj);
        }

        /// <summary>
        /// There are no passé simple or subjonctif imparfait lines. TRAYONS differs from TRAIRE at
        /// the fourth letter, giving TRA.
        /// </summary>
        private static VerbConjugation build121Conj()
        {
            string rawConj =
                    "Infinitif : TRAIRE\n" +
                    "Indicatif présent : TRAIS TRAIT TRAYONS TRAYEZ TRAIENT\n" +
                    "Indicatif imparfait : TRAYAIS TRAYAIT TRAYIONS TRAYIEZ TRAYAIENT\n" +
                    "Indicatif futur simple : TRAIRAI TRAIRAS TRAIRA TRAIRONS TRAIREZ TRAIRONT\n" +
                    "Subjonctif présent : TRAIE TRAIES TRAYIONS TRAYIEZ TRAIENT\n" +
                    "Conditionnel présent : TRAIRAIS TRAIRAIT TRAIRIONS TRAIRIEZ TRAIRAIENT\n" +
                    "Impératif : TRAIS TRAYONS TRAYEZ\n" +
                    "Participe présent : TRAYANT\n" +
                    "Participe passé : TRAIT TRAITS TRAITE TRAITES\n";

            return BuildAllConj("traire", rawConj);
        }

        /// <summary>
        /// FONT differs from FAIRE at the second letter, so the stem is F.
        /// </summary>
        private static VerbConjugation build122Conj()
        {
            string rawConj =
                    "Infinitif : FAIRE\n" +
                    "Indicatif présent : FAIS FAIT FAISONS FAITES FONT\n" +
                    "Indicatif imparfait : FAISAIS FAISAIT FAISIONS FAISIEZ FAISAIENT\n" +
                    "Indicatif futur simple : FERAI FERAS FERA FERONS FEREZ FERONT\n" +
                    "Indicatif passé simple : FIS FIT FÎMES FÎTES FIRENT\n" +
                    "Subjonctif présent : FASSE FASSES FASSIONS FASSIEZ FASSENT\n" +
                    "Subjonctif imparfait : FISSE FISSES FÎT FISSIONS FISSIEZ FISSENT\n" +
                    "Conditionnel présent : FERAIS FERAIT FERIONS FERIEZ FERAIENT\n" +
                    "Impératif : FAIS FAISONS FAITES\n" +
                    "Participe présent : FAISANT\n" +
                    "Participe passé : FAIT FAITS FAITE FAITES\n";

            return BuildAllConj("faire", rawConj);
        }

        /// <summary>
        /// TUS differs from TAIRE at the second letter, so the stem is T.
        /// </summary>
        private static VerbConjugation build123Conj()
        {
            string rawConj =
                    "Infinitif : TAIRE\n" +
                    "Indicatif présent : TAIS TAIT TAISONS TAISEZ TAISENT\n" +
                    "Indicatif imparfait : TAISAIS TAISAIT TAISIONS TAISIEZ TAISAIENT\n" +
                    "Indicatif futur simple : TAIRAI TAIRAS TAIRA TAIRONS TAIREZ TAIRONT\n" +
                    "Indicatif passé simple : TUS TUT TÛMES TÛTES TURENT\n" +
                    "Subjonctif présent : TAISE TAISES TAISIONS TAISIEZ TAISENT\n" +
                    "Subjonctif imparfait : TUSSE TUSSES TÛT TUSSIONS TUSSIEZ TUSSENT\n" +
                    "Conditionnel présent : TAIRAIS TAIRAIT TAIRIONS TAIRIEZ TAIRAIENT\n" +
                    "Impératif : TAIS TAISONS TAISEZ\n" +
                    "Participe présent : TAISANT\n" +
                    "Participe passé : TU TUS TUE TUES\n";

            return BuildAllConj("taire", rawConj);
        }

        /// <summary>
        /// CRUS differs from CROIRE at the third letter, giving CR.
        /// </summary>
        private static VerbConjugation build124Conj()
        {
            string rawConj =
                    "Infinitif : CROIRE\n" +
                    "Indicatif présent : CROIS CROIT CROYONS CROYEZ CROIENT\n" +
                    "Indicatif imparfait : CROYAIS CROYAIT CROYIONS CROYIEZ CROYAIENT\n" +
                    "Indicatif futur simple : CROIRAI CROIRAS CROIRA CROIRONS CROIREZ CROIRONT\n" +
                    "Indicatif passé simple : CRUS CRUT CRÛMES CRÛTES CRURENT\n" +
                    "Subjonctif présent : CROIE CROIES CROYIONS CROYIEZ CROIENT\n" +
                    "Subjonctif imparfait : CRUSSE CRUSSES CRÛT CRUSSIONS CRUSSIEZ CRUSSENT\n" +
                    "Conditionnel présent : CROIRAIS CROIRAIT CROIRIONS CROIRIEZ CROIRAIENT\n" +
                    "Impératif : CROIS CROYONS CROYEZ\n" +
                    "Participe présent : CROYANT\n" +
                    "Participe passé : CRU CRUS CRUE CRUES\n";

            return BuildAllConj("croire", rawConj);
        }

        /// <summary>
        /// BUVONS differs from BOIRE at the second letter, so the stem is B.
        /// </summary>
        private static VerbConjugation build125Conj()
        {
            string rawConj =
                    "Infinitif : BOIRE\n" +
                    "Indicatif présent : BOIS BOIT BUVONS BUVEZ BOIVENT\n" +
                    "Indicatif imparfait : BUVAIS BUVAIT BUVIONS BUVIEZ BUVAIENT\n" +
                    "Indicatif futur simple : BOIRAI BOIRAS BOIRA BOIRONS BOIREZ BOIRONT\n" +
                    "Indicatif passé simple : BUS BUT BÛMES BÛTES BURENT\n" +
                    "Subjonctif présent : BOIVE BOIVES BUVIONS BUVIEZ BOIVENT\n" +
                    "Subjonctif imparfait : BUSSE BUSSES BÛT BUSSIONS BUSSIEZ BUSSENT\n" +
                    "Conditionnel présent : BOIRAIS BOIRAIT BOIRIONS BOIRIEZ BOIRAIENT\n" +
                    "Impératif : BOIS BUVONS BUVEZ\n" +
                    "Participe présent : BUVANT\n" +
                    "Participe passé : BU BUS BUE BUES\n";

            return BuildAllConj("boire", rawConj);
        }

        /// <summary>
        /// LUS differs from LIRE at the second letter, so the stem is L.
        /// </summary>
        private static VerbConjugation build126Conj()
        {
            string rawConj =
                    "Infinitif : LIRE\n" +
                    "Indicatif présent : LIS LIT LISONS LISEZ LISENT\n" +
                    "Indicatif imparfait : LISAIS LISAIT LISIONS LISIEZ LISAIENT\n" +
                    "Indicatif futur simple : LIRAI LIRAS LIRA LIRONS LIREZ LIRONT\n" +
                    "Indicatif passé simple : LUS LUT LÛMES LÛTES LURENT\n" +
                    "Subjonctif présent : LISE LISES LISIONS LISIEZ LISENT\n" +
                    "Subjonctif imparfait : LUSSE LUSSES LÛT LUSSIONS LUSSIEZ LUSSENT\n" +
                    "Conditionnel présent : LIRAIS LIRAIT LIRIONS LIRIEZ LIRAIENT\n" +
                    "Impératif : LIS LISONS LISEZ\n" +
                    "Participe présent : LISANT\n" +
                    "Participe passé : LU LUS LUE LUES\n";

            return BuildAllConj("lire", rawConj);
        }

        /// <summary>
        /// DIS matches DIRE through DI, but DÎMES differs at the second letter, so the stem is DI
        /// only if TextTool.RemoveAccentuation turns Î into I; otherwise it is D.
        /// </summary>
        private static VerbConjugation build127Conj()
        {
            string rawConj =
                    "Infinitif : DIRE\n" +
                    "Indicatif présent : DIS DIT DISONS DITES DISENT\n" +
                    "Indicatif imparfait : DISAIS DISAIT DISIONS DISIEZ DISAIENT\n" +
                    "Indicatif futur simple : DIRAI DIRAS DIRA DIRONS DIREZ DIRONT\n" +
                    "Indicatif passé simple : DIS DIT DÎMES DÎTES DIRENT\n" +
                    "Subjonctif présent : DISE DISES DISIONS DISIEZ DISENT\n" +
                    "Subjonctif imparfait : DISSE DISSES DÎT DISSIONS DISSIEZ DISSENT\n" +
                    "Conditionnel présent : DIRAIS DIRAIT DIRIONS DIRIEZ DIRAIENT\n" +
                    "Impératif : DIS DISONS DITES\n" +
                    "Participe présent : DISANT\n" +
                    "Participe passé : DIT DITS DITE DITES\n";

            return BuildAllConj("dire", rawConj);
        }

        /// <summary>
        /// PRÉDIS matches PRÉDIRE through PRÉDI, but PRÉDÎMES differs at the fifth letter, so the
        /// helper's treatment of Î decides between PRÉDI and PRÉD.
        /// </summary>
        private static VerbConjugation build128Conj()
        {
            string rawConj =
                    "Infinitif : PRÉDIRE\n" +
                    "Indicatif présent : PRÉDIS PRÉDIT PRÉDISONS PRÉDISEZ PRÉDISENT\n" +
                    "Indicatif imparfait : PRÉDISAIS PRÉDISAIT PRÉDISIONS PRÉDISIEZ PRÉDISAIENT\n" +
                    "Indicatif futur simple : PRÉDIRAI PRÉDIRAS PRÉDIRA PRÉDIRONS PRÉDIREZ PRÉDIRONT\n" +
                    "Indicatif passé simple : PRÉDIS PRÉDIT PRÉDÎMES PRÉDÎTES PRÉDIRENT\n" +
                    "Subjonctif présent : PRÉDISE PRÉDISES PRÉDISIONS PRÉDISIEZ PRÉDISENT\n" +
                    "Subjonctif imparfait : PRÉDISSE PRÉDISSES PRÉDÎT PRÉDISSIONS PRÉDISSIEZ PRÉDISSENT\n" +
                    "Conditionnel présent : PRÉDIRAIS PRÉDIRAIT PRÉDIRIONS PRÉDIRIEZ PRÉDIRAIENT\n" +
                    "Impératif : PRÉDIS PRÉDISONS PRÉDISEZ\n" +
                    "Participe présent : PRÉDISANT\n" +
                    "Participe passé : PRÉDIT PRÉDITS PRÉDITE PRÉDITES\n";

            return BuildAllConj("prédire", rawConj);
        }

        /// <summary>
        /// RIS matches RIRE through RI, and RÎMES differs at the second letter. The past participle
        /// RI is two letters, so the stem is at most two.
        /// </summary>
        private static VerbConjugation build129Conj()
        {
            string rawConj =
                    "Infinitif : RIRE\n" +
                    "Indicatif présent : RIS RIT RIONS RIEZ RIENT\n" +
                    "Indicatif imparfait : RIAIS RIAIT RIIONS RIIEZ RIAIENT\n" +
                    "Indicatif futur simple : RIRAI RIRAS RIRA RIRONS RIREZ RIRONT\n" +
                    "Indicatif passé simple : RIS RIT RÎMES RÎTES RIRENT\n" +
                    "Subjonctif présent : RIE RIES RIIONS RIIEZ RIENT\n" +
                    "Subjonctif imparfait : RISSE RISSES RÎT RISSIONS RISSIEZ RISSENT\n" +
                    "Conditionnel présent : RIRAIS RIRAIT RIRIONS RIRIEZ RIRAIENT\n" +
                    "Impératif : RIS RIONS RIEZ\n" +
                    "Participe présent : RIANT\n" +
                    "Participe passé : RI\n";

            return BuildAllConj("rire", rawConj);
        }

        /// <summary>
        /// ÉCRIS and ÉCRIVONS differ from ÉCRIRE at the fifth letter, giving ÉCRI.
        /// </summary>
        private static VerbConjugation build130Conj()
        {
            string rawConj =
                    "Infinitif : ÉCRIRE\n" +
                    "Indicatif présent : ÉCRIS ÉCRIT ÉCRIVONS ÉCRIVEZ ÉCRIVENT\n" +
                    "Indicatif imparfait : ÉCRIVAIS ÉCRIVAIT ÉCRIVIONS ÉCRIVIEZ ÉCRIVAIENT\n" +
                    "Indicatif futur simple : ÉCRIRAI ÉCRIRAS ÉCRIRA ÉCRIRONS ÉCRIREZ ÉCRIRONT\n" +
                    "Indicatif passé simple : ÉCRIVIS ÉCRIVIT ÉCRIVÎMES ÉCRIVÎTES ÉCRIVIRENT\n" +
                    "Subjonctif présent : ÉCRIVE ÉCRIVES ÉCRIVIONS ÉCRIVIEZ ÉCRIVENT\n" +
                    "Subjonctif imparfait : ÉCRIVISSE ÉCRIVISSES ÉCRIVÎT ÉCRIVISSIONS ÉCRIVISSIEZ ÉCRIVISSENT\n" +
                    "Conditionnel présent : ÉCRIRAIS ÉCRIRAIT ÉCRIRIONS ÉCRIRIEZ ÉCRIRAIENT\n" +
                    "Impératif : ÉCRIS ÉCRIVONS ÉCRIVEZ\n" +
                    "Participe présent : ÉCRIVANT\n" +
                    "Participe passé : ÉCRIT ÉCRITS ÉCRITE ÉCRITES\n";

            return BuildAllConj("écrire", rawConj);
        }

        /// <summary>
        /// The present has two words and there is no subjonctif imparfait line; the two-word past
        /// participle BRUI BRUIT is copied in order. BRUYAIS differs from BRUIRE at the fourth
        /// letter, giving BRU.
        /// </summary>
        private static VerbConjugation build131Conj()
        {
            string rawConj =
                    "Infinitif : BRUIRE\n" +
                    "Indicatif présent : BRUIS BRUIT\n" +
                    "Indicatif imparfait : BRUYAIS BRUYAIT BRUYIONS BRUYIEZ BRUYAIENT\n" +
                    "Indicatif futur simple : BRUIRAI BRUIRAS BRUIRA BRUIRONS BRUIREZ BRUIRONT\n" +
                    "Indicatif passé simple : BRUIS BRUIT BRUÎMES BRUÎTES BRUIRENT\n" +
                    "Subjonctif présent : BRUISSE BRUISSES BRUISSIONS BRUISSIEZ BRUISSENT\n" +
                    "Conditionnel présent : BRUIRAIS BRUIRAIT BRUIRIONS BRUIRIEZ BRUIRAIENT\n" +
                    "Impératif : BRUIS BRUISSONS BRUISSEZ\n" +
                    "Participe présent : BRUISSANT\n" +
                    "Participe passé : BRUI BRUIT\n";

            return BuildAllConj("bruire", rawConj);
        }

        /// <summary>
        /// CIRCONCIS matches CIRCONCIRE through eight letters, but CIRCONCÎMES differs at the
        /// eighth, so the stem is CIRCONCI or CIRCONC depending on TextTool.RemoveAccentuation.
        /// </summary>
        private static VerbConjugation build132Conj()
        {
            string rawConj =
                    "Infinitif : CIRCONCIRE\n" +
                    "Indicatif présent : CIRCONCIS CIRCONCIT CIRCONCISONS CIRCONCISEZ CIRCONCISENT\n" +
                    "Indicatif imparfait : CIRCONCISAIS CIRCONCISAIT CIRCONCISIONS CIRCONCISIEZ CIRCONCISAIENT\n" +
                    "Indicatif futur simple : CIRCONCIRAI CIRCONCIRAS CIRCONCIRA CIRCONCIRONS CIRCONCIREZ CIRCONCIRONT\n" +
                    "Indicatif passé simple : CIRCONCIS CIRCONCIT CIRCONCÎMES CIRCONCÎTES CIRCONCIRENT\n" +
                    "Subjonctif présent : CIRCONCISE CIRCONCISES CIRCONCISIONS CIRCONCISIEZ CIRCONCISENT\n" +
                    "Subjonctif imparfait : CIRCONCISSE CIRCONCISSES CIRCONCÎT CIRCONCISSIONS CIRCONCISSIEZ CIRCONCISSENT\n" +
                    "Conditionnel présent : CIRCONCIRAIS CIRCONCIRAIT CIRCONCIRIONS CIRCONCIRIEZ CIRCONCIRAIENT\n" +
                    "Impératif : CIRCONCIS CIRCONCISONS CIRCONCISEZ\n" +
                    "Participe présent : CIRCONCISANT\n" +
                    "Participe passé : CIRCONCIS CIRCONCISE CIRCONCISES\n";

            return BuildAllConj("circoncire", rawConj);
        }

        /// <summary>
        /// SUFFIS matches SUFFIRE through SUFFI, and the one-word past participle SUFFI is five
        /// letters. SUFFÎMES differs at the fifth letter, so the stem is SUFFI or SUFF depending on
        /// TextTool.RemoveAccentuation.
        /// </summary>
        private static VerbConjugation build133Conj()
        {
            string rawConj =
                    "Infinitif : SUFFIRE\n" +
                    "Indicatif présent : SUFFIS SUFFIT SUFFISONS SUFFISEZ SUFFISENT\n" +
                    "Indicatif imparfait : SUFFISAIS SUFFISAIT SUFFISIONS SUFFISIEZ SUFFISAIENT\n" +
                    "Indicatif futur simple : SUFFIRAI SUFFIRAS SUFFIRA SUFFIRONS SUFFIREZ SUFFIRONT\n" +
                    "Indicatif passé simple : SUFFIS SUFFIT SUFFÎMES SUFFÎTES SUFFIRENT\n" +
                    "Subjonctif présent : SUFFISE SUFFISES SUFFISIONS SUFFISIEZ SUFFISENT\n" +
                    "Subjonctif imparfait : SUFFISSE SUFFISSES SUFFÎT SUFFISSIONS SUFFISSIEZ SUFFISSENT\n" +
                    "Conditionnel présent : SUFFIRAIS SUFFIRAIT SUFFIRIONS SUFFIRIEZ SUFFIRAIENT\n" +
                    "Impératif : SUFFIS SUFFISONS SUFFISEZ\n" +
                    "Participe présent : SUFFISANT\n" +
                    "Participe passé : SUFFI\n";

            return BuildAllConj("suffire", rawConj);
        }

        /// <summary>
        /// Only six lines: the infinitive, a two-word present, the future, the conditional, a
        /// one-word imperative and the past participle. Every other section finds no label and
        /// stays empty. FRIS differs from FRIRE at the fourth letter, giving FRI.
        /// </summary>
        private static VerbConjugation build134Conj()
        {
            string rawConj =
                    "Infinitif : FRIRE\n" +
                    "Indicatif présent : FRIS FRIT\n" +
                    "Indicatif futur simple : FRIRAI FRIRAS FRIRA FRIRONS FRIREZ FRIRONT\n" +
                    "Conditionnel présent : FRIRAIS FRIRAIT FRIRIONS FRIRIEZ FRIRAIENT\n" +
                    "Impératif : FRIS\n" +
                    "Participe passé : FRIT FRITS FRITE FRITES\n";

            return BuildAllConj("frire", rawConj);
        }

        /// <summary>
        /// CONDUIS differs from CONDUIRE at the seventh letter, giving CONDUI; CONDUISONS becomes
        /// SONS.
        /// </summary>
        private static VerbConjugation build135Conj()
        {
            string rawConj =
                    "Infinitif : CONDUIRE\n" +
                    "Indicatif présent : CONDUIS CONDUIT CONDUISONS CONDUISEZ CONDUISENT\n" +
                    "Indicatif imparfait : CONDUISAIS CONDUISAIT CONDUISIONS CONDUISIEZ CONDUISAIENT\n" +
                    "Indicatif futur simple : CONDUIRAI CONDUIRAS CONDUIRA CONDUIRONS CONDUIREZ CONDUIRONT\n" +
                    "Indicatif passé simple : CONDUISIS CONDUISIT CONDUISÎMES CONDUISÎTES CONDUISIRENT\n" +
                    "Subjonctif présent : CONDUISE CONDUISES CONDUISIONS CONDUISIEZ CONDUISENT\n" +
                    "Subjonctif imparfait : CONDUISISSE CONDUISISSES CONDUISÎT CONDUISISSIONS CONDUISISSIEZ CONDUISISSENT\n" +
                    "Conditionnel présent : CONDUIRAIS CONDUIRAIT CONDUIRIONS CONDUIRIEZ CONDUIRAIENT\n" +
                    "Impératif : CONDUIS CONDUISONS CONDUISEZ\n" +
                    "Participe présent : CONDUISANT\n" +
                    "Participe passé : CONDUIT CONDUITS CONDUITE CONDUITES\n";

            return BuildAllConj("conduire", rawConj);
        }

        /// <summary>
        /// NUIS gives the stem NUI, and the one-word past participle NUI becomes an empty ending.
        /// </summary>
        private static VerbConjugation build136Conj()
        {
            string rawConj =
                    "Infinitif : NUIRE\n" +
                    "Indicatif présent : NUIS NUIT NUISONS NUISEZ NUISENT\n" +
                    "Indicatif imparfait : NUISAIS NUISAIT NUISIONS NUISIEZ NUISAIENT\n" +
                    "Indicatif futur simple : NUIRAI NUIRAS NUIRA NUIRONS NUIREZ NUIRONT\n" +
                    "Indicatif passé simple : NUISIS NUISIT NUISÎMES NUISÎTES NUISIRENT\n" +
                    "Subjonctif présent : NUISE NUISES NUISIONS NUISIEZ NUISENT\n" +
                    "Subjonctif imparfait : NUISISSE NUISISSES NUISÎT NUISISSIONS NUISISSIEZ NUISISSENT\n" +
                    "Conditionnel présent : NUIRAIS NUIRAIT NUIRIONS NUIRIEZ NUIRAIENT\n" +
                    "Impératif : NUIS NUISONS NUISEZ\n" +
                    "Participe présent : NUISANT\n" +
                    "Participe passé : NUI\n";

            return BuildAllConj("nuire", rawConj);
        }

        /// <summary>
        /// The passé simple has ten words, LUI… and LUIS… forms. BuildAllConj turns each five-word
        /// group into six entries, ordered first, second, first, third, fourth, fifth. LUIS gives a
        /// stem of at most LUI, and LUÎMES can lower it to LU depending on
        /// TextTool.RemoveAccentuation.
        /// </summary>
        private static VerbConjugation build137Conj()
        {
            string rawConj =
                    "Infinitif : LUIRE\n" +
                    "Indicatif présent : LUIS LUIT LUISONS LUISEZ LUISENT\n" +
                    "Indicatif imparfait : LUISAIS LUISAIT LUISIONS LUISIEZ LUISAIENT\n" +
                    "Indicatif futur simple : LUIRAI LUIRAS LUIRA LUIRONS LUIREZ LUIRONT\n" +
                    "Indicatif passé simple : LUIS LUIT LUÎMES LUÎTES LUIRENT LUISIS LUISIT LUISÎMES LUISÎTES LUISIRENT\n" +
                    "Subjonctif présent : LUISE LUISES LUISIONS LUISIEZ LUISENT\n" +
                    "Subjonctif imparfait : LUISISSE LUISISSES LUISÎT LUISISSIONS LUISISSIEZ LUISISSENT\n" +
                    "Conditionnel présent : LUIRAIS LUIRAIT LUIRIONS LUIRIEZ LUIRAIENT\n" +
                    "Impératif : LUIS LUISONS LUISEZ\n" +
                    "Participe présent : LUISANT\n" +
                    "Participe passé : LUI\n";

            return BuildAllConj("luire", rawConj);
        }

        /// <summary>
        /// MAUDIS matches MAUDIRE through MAUDI, but MAUDÎMES differs at the fifth letter, so the
        /// helper's treatment of Î decides between MAUDI and MAUD.
        /// </summary>
        private static VerbConjugation build138Conj()
        {
            string rawConj =
                    "Infinitif : MAUDIRE\n" +
                    "Indicatif présent : MAUDIS MAUDIT MAUDISSONS MAUDISSEZ MAUDISSENT\n" +
                    "Indicatif imparfait : MAUDISSAIS MAUDISSAIT MAUDISSIONS MAUDISSIEZ MAUDISSAIENT\n" +
                    "Indicatif futur simple : MAUDIRAI MAUDIRAS MAUDIRA MAUDIRONS MAUDIREZ MAUDIRONT\n" +
                    "Indicatif passé simple : MAUDIS MAUDIT MAUDÎMES MAUDÎTES MAUDIRENT\n" +
                    "Subjonctif présent : MAUDISSE MAUDISSES MAUDISSIONS MAUDISSIEZ MAUDISSENT\n" +
                    "Subjonctif imparfait : MAUDISSE MAUDISSES MAUDÎT MAUDISSIONS MAUDISSIEZ MAUDISSENT\n" +
                    "Conditionnel présent : MAUDIRAIS MAUDIRAIT MAUDIRIONS MAUDIRIEZ MAUDIRAIENT\n" +
                    "Impératif : MAUDIS MAUDISSONS MAUDISSEZ\n" +
                    "Participe présent : MAUDISSANT\n" +
                    "Participe passé : MAUDIT MAUDITS MAUDITE MAUDITES\n";

            return BuildAllConj("maudire", rawConj);
        }

        /// <summary>
        /// COMPLUS differs from COMPLAIRE at the sixth letter, giving COMPL; the past participle
        /// has one word.
        /// </summary>
        private static VerbConjugation build139Conj()
        {
            string rawConj =
                    "Infinitif : COMPLAIRE\n" +
                    "Indicatif présent : COMPLAIS COMPLAÎT COMPLAISONS COMPLAISEZ COMPLAISENT\n" +
                    "Indicatif imparfait : COMPLAISAIS COMPLAISAIT COMPLAISIONS COMPLAISIEZ COMPLAISAIENT\n" +
                    "Indicatif futur simple : COMPLAIRAI COMPLAIRAS COMPLAIRA COMPLAIRONS COMPLAIREZ COMPLAIRONT\n" +
                    "Indicatif passé simple : COMPLUS COMPLUT COMPLÛMES COMPLÛTES COMPLURENT\n" +
                    "Subjonctif présent : COMPLAISE COMPLAISES COMPLAISIONS COMPLAISIEZ COMPLAISENT\n" +
                    "Subjonctif imparfait : COMPLUSSE COMPLUSSES COMPLÛT COMPLUSSIONS COMPLUSSIEZ COMPLUSSENT\n" +
                    "Conditionnel présent : COMPLAIRAIS COMPLAIRAIT COMPLAIRIONS COMPLAIRIEZ COMPLAIRAIENT\n" +
                    "Impératif : COMPLAIS COMPLAISONS COMPLAISEZ\n" +
                    "Participe présent : COMPLAISANT\n" +
                    "Participe passé : COMPLU\n";

            return BuildAllConj("complaire", rawConj);
        }

        /// <summary>
        /// VAINQUONS differs from VAINCRE at the fifth letter, giving VAIN, so VAINCS becomes CS
        /// and VAINQUONS becomes QUONS.
        /// </summary>
        private static VerbConjugation build140Conj()
        {
            string rawConj =
                    "Infinitif : VAINCRE\n" +
                    "Indicatif présent : VAINCS VAINC VAINQUONS VAINQUEZ VAINQUENT\n" +
                    "Indicatif imparfait : VAINQUAIS VAINQUAIT VAINQUIONS VAINQUIEZ VAINQUAIENT\n" +
                    "Indicatif futur simple : VAINCRAI VAINCRAS VAINCRA VAINCRONS VAINCREZ VAINCRONT\n" +
                    "Indicatif passé simple : VAINQUIS VAINQUIT VAINQUÎMES VAINQUÎTES VAINQUIRENT\n" +
                    "Subjonctif présent : VAINQUE VAINQUES VAINQUIONS VAINQUIEZ VAINQUENT\n" +
                    "Subjonctif imparfait : VAINQUISSE VAINQUISSES VAINQUÎT VAINQUISSIONS VAINQUISSIEZ VAINQUISSENT\n" +
                    "Conditionnel présent : VAINCRAIS VAINCRAIT VAINCRIONS VAINCRIEZ VAINCRAIENT\n" +
                    "Impératif : VAINCS VAINQUONS VAINQUEZ\n" +
                    "Participe présent : VAINQUANT\n" +
                    "Participe passé : VAINCU VAINCUS VAINCUE VAINCUES\n";

            return BuildAllConj("vaincre", rawConj);
        }

        /// <summary>
        /// CLOS differs from CLORE at the fourth letter and CLÔT at the third, so the stem is CLO
        /// or CL depending on TextTool.RemoveAccentuation. The past participle has three words.
        /// </summary>
        private static VerbConjugation build141Conj()
        {
            string rawConj =
                    "Infinitif : CLORE\n" +
                    "Indicatif présent : CLOS CLÔT CLOSONS CLOSEZ CLOSENT\n" +
                    "Indicatif imparfait : CLOSAIS CLOSAIT CLOSIONS CLOSIEZ CLOSAIENT\n" +
                    "Indicatif futur simple : CLORAI CLORAS CLORA CLORONS CLOREZ CLORONT\n" +
                    "Indicatif passé simple : CLOSIS CLOSIT CLOSÎMES CLOSÎTES CLOSIRENT\n" +
                    "Subjonctif présent : CLOSE CLOSES CLOSIONS CLOSIEZ CLOSENT\n" +
                    "Subjonctif imparfait : CLOSISSE CLOSISSES CLOSÎT CLOSISSIONS CLOSISSIEZ CLOSISSENT\n" +
                    "Conditionnel présent : CLORAIS CLORAIT CLORIONS CLORIEZ CLORAIENT\n" +
                    "Impératif : CLOS CLOSONS CLOSEZ\n" +
                    "Participe présent : CLOSANT\n" +
                    "Participe passé : CLOS CLOSE CLOSES\n";

            return BuildAllConj("clore", rawConj);
        }

        /// <summary>
        /// CONCLUS and CONCLUONS differ from CONCLURE at the seventh letter, but CONCLÛMES differs
        /// at the sixth, so the stem is CONCLU or CONCL depending on TextTool.RemoveAccentuation.
        /// </summary>
        private static VerbConjugation build143Conj()
        {
            string rawConj =
                    "Infinitif : CONCLURE\n" +
                    "Indicatif présent : CONCLUS CONCLUT CONCLUONS CONCLUEZ CONCLUENT\n" +
                    "Indicatif imparfait : CONCLUAIS CONCLUAIT CONCLUIONS CONCLUIEZ CONCLUAIENT\n" +
                    "Indicatif futur simple : CONCLURAI CONCLURAS CONCLURA CONCLURONS CONCLUREZ CONCLURONT\n" +
                    "Indicatif passé simple : CONCLUS CONCLUT CONCLÛMES CONCLÛTES CONCLURENT\n" +
                    "Subjonctif présent : CONCLUE CONCLUES CONCLUIONS CONCLUIEZ CONCLUENT\n" +
                    "Subjonctif imparfait : CONCLUSSE CONCLUSSES CONCLÛT CONCLUSSIONS CONCLUSSIEZ CONCLUSSENT\n" +
                    "Conditionnel présent : CONCLURAIS CONCLURAIT CONCLURIONS CONCLURIEZ CONCLURAIENT\n" +
                    "Impératif : CONCLUS CONCLUONS CONCLUEZ\n" +
                    "Participe présent : CONCLUANT\n" +
                    "Participe passé : CONCLU CONCLUS CONCLUE CONCLUES\n";

            return BuildAllConj("conclure", rawConj);
        }

        /// <summary>
        /// INCLUS differs from INCLURE at the sixth letter, but INCLÛMES differs at the fifth, so
        /// the stem is INCLU or INCL depending on TextTool.RemoveAccentuation. The past participle
        /// has three words.
        /// </summary>
        private static VerbConjugation build144Conj()
        {
            string rawConj =
                    "Infinitif : INCLURE\n" +
                    "Indicatif présent : INCLUS INCLUT INCLUONS INCLUEZ INCLUENT\n" +
                    "Indicatif imparfait : INCLUAIS INCLUAIT INCLUIONS INCLUIEZ INCLUAIENT\n" +
                    "Indicatif futur simple : INCLURAI INCLURAS INCLURA INCLURONS INCLUREZ INCLURONT\n" +
                    "Indicatif passé simple : INCLUS INCLUT INCLÛMES INCLÛTES INCLURENT\n" +
                    "Subjonctif présent : INCLUE INCLUES INCLUIONS INCLUIEZ INCLUENT\n" +
                    "Subjonctif imparfait : INCLUSSE INCLUSSES INCLÛT INCLUSSIONS INCLUSSIEZ INCLUSSENT\n" +
                    "Conditionnel présent : INCLURAIS INCLURAIT INCLURIONS INCLURIEZ INCLURAIENT\n" +
                    "Impératif : INCLUS INCLUONS INCLUEZ\n" +
                    "Participe présent : INCLUANT\n" +
                    "Participe passé : INCLUS INCLUSE INCLUSES\n";

            return BuildAllConj("inclure", rawConj);
        }

        /// <summary>
        /// SUIS differs from SUIVRE at the fourth letter, giving SUI.
        /// </summary>
        private static VerbConjugation build145Conj()
        {
            string rawConj =
                    "Infinitif : SUIVRE\n" +
                    "Indicatif présent : SUIS SUIT SUIVONS SUIVEZ SUIVENT\n" +
                    "Indicatif imparfait : SUIVAIS SUIVAIT SUIVIONS SUIVIEZ SUIVAIENT\n" +
                    "Indicatif futur simple : SUIVRAI SUIVRAS SUIVRA SUIVRONS SUIVREZ SUIVRONT\n" +
                    "Indicatif passé simple : SUIVIS SUIVIT SUIVÎMES SUIVÎTES SUIVIRENT\n" +
                    "Subjonctif présent : SUIVE SUIVES SUIVIONS SUIVIEZ SUIVENT\n" +
                    "Subjonctif imparfait : SUIVISSE SUIVISSES SUIVÎT SUIVISSIONS SUIVISSIEZ SUIVISSENT\n" +
                    "Conditionnel présent : SUIVRAIS SUIVRAIT SUIVRIONS SUIVRIEZ SUIVRAIENT\n" +
                    "Impératif : SUIS SUIVONS SUIVEZ\n" +
                    "Participe présent : SUIVANT\n" +
                    "Participe passé : SUIVI SUIVIS SUIVIE SUIVIES\n";

            return BuildAllConj("suivre", rawConj);
        }
        /// <summary>
        /// VÉCUS differs from VIVRE at the second letter, so the stem is V.
        /// </summary>
        private static VerbConjugation build146Conj()
        {
            string rawConj =
                    "Infinitif : VIVRE\n" +
                    "Indicatif présent : VIS VIT VIVONS VIVEZ VIVENT\n" +
                    "Indicatif imparfait : VIVAIS VIVAIT VIVIONS VIVIEZ VIVAIENT\n" +
                    "Indicatif futur simple : VIVRAI VIVRAS VIVRA VIVRONS VIVREZ VIVRONT\n" +
                    "Indicatif passé simple : VÉCUS VÉCUT VÉCÛMES VÉCÛTES VÉCURENT\n" +
                    "Subjonctif présent : VIVE VIVES VIVIONS VIVIEZ VIVENT\n" +
                    "Subjonctif imparfait : VÉCUSSE VÉCUSSES VÉCÛT VÉCUSSIONS VÉCUSSIEZ VÉCUSSENT\n" +
                    "Conditionnel présent : VIVRAIS VIVRAIT VIVRIONS VIVRIEZ VIVRAIENT\n" +
                    "Impératif : VIS VIVONS VIVEZ\n" +
                    "Participe présent : VIVANT\n" +
                    "Participe passé : VÉCU VÉCUS VÉCUE VÉCUES\n";

            return BuildAllConj("vivre", rawConj);
        }

        /// <summary>
        /// Holds only Infinitif, Participe passé and Défectif lines, so every other list stays
        /// empty. FAILLE and FAUT differ from FALLOIR at the third letter, so the stem is FA. The
        /// eight defective words become ILLE, LLAIT, LLU, LLUT, LLÛT, UDRA, UDRAIT, UT.
        /// </summary>
        private static VerbConjugation build210Conj()
        {
            string rawConj =
                    "Infinitif : FALLOIR\n" +
                    "Participe passé : FALLU\n" +
                    "Défectif : FAILLE FALLAIT FALLU FALLUT FALLÛT FAUDRA FAUDRAIT FAUT\n";

            return BuildAllConj("falloir", rawConj);
        }

        /// <summary>
        /// Only a one-word present participle and a ten-word Défectif line. MESSIED differs from
        /// MESSEOIR at the fifth letter, giving MESS.
        /// </summary>
        private static VerbConjugation build215Conj()
        {
            string rawConj =
                    "Infinitif : MESSEOIR\n" +
                    "Participe présent : MESSÉANT\n" +
                    "Défectif : MESSÉANT MESSEYAIENT MESSEYAIT MESSIED MESSIÉE MESSIÉENT MESSIÉRA MESSIÉRAIENT MESSIÉRAIT MESSIÉRONT\n";

            return BuildAllConj("messeoir", rawConj);
        }

        /// <summary>
        /// A two-word present participle and eleven defective words. SIED differs from SEOIR at the
        /// second letter, so the stem is S.
        /// </summary>
        private static VerbConjugation build225Conj()
        {
            string rawConj =
                    "Infinitif : SEOIR\n" +
                    "Participe présent : SÉANT SEYANT\n" +
                    "Défectif : SÉANT SEYAIENT SEYAIT SEYANT SIED SIÉE SIÉENT SIÉRA SIÉRAIENT SIÉRAIT SIÉRONT\n";

            return BuildAllConj("seoir", rawConj);
        }

        /// <summary>
        /// Parses one labelled block into a VerbConjugation in three passes. First it reads up to
        /// twelve sections in a fixed order, splitting each line on single spaces. Next it narrows
        /// the stem length with getFixedWordLength over every section. Finally it cuts that many
        /// leading characters off each form and maps each section's words into an output list. Some
        /// word counts make that mapping duplicate or reorder words, as the branches below show.
        /// </summary>
        private static VerbConjugation BuildAllConj(string baseWord, string rawConjugation)
        {
            // The first newline marks the end of the infinitive line.
            int startIndex = rawConjugation.IndexOf('\n');
            // The infinitive is read without a presence check, so every block must start with an
            // Infinitif line. TextTool.Substring receives the index just past the label and the
            // newline index as its bounds.
            string[] infinitive = TextTool.Substring(rawConjugation, rawConjugation.IndexOf("Infinitif : ") + "Infinitif : ".Length, startIndex)
                    .Split(' ');
            // Drops the consumed line so that the next section's label is expected on the first
            // line of what remains.
            rawConjugation = rawConjugation.Substring(startIndex + 1);

            // Each section repeats one pattern: find the first newline of what remains, look for
            // the label anywhere, and if it is found, take the words between label and newline and
            // drop one line. Because the end is always the first newline, a label that is present
            // must be on the current first line; with lines out of this order, the two bounds
            // would come from different lines.
            startIndex = rawConjugation.IndexOf('\n');
            String[] presentIndicative = null;
            int j = rawConjugation.IndexOf("Indicatif présent : ");
            // A missing label leaves the array null and consumes nothing, which is how defective
            // models skip whole tenses.
            if (j != -1)
            {
                presentIndicative = TextTool.Substring(rawConjugation, j + "Indicatif présent : ".Length, startIndex)
                        .Split(' ');
                // Dropping a line only after a match keeps the next label on the first line when a
                // tense is absent.
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] imperfectIndicative = null;
            j = rawConjugation.IndexOf("Indicatif imparfait : ");
            if (j != -1)
            {
                imperfectIndicative = TextTool.Substring(rawConjugation, j + "Indicatif imparfait : ".Length, startIndex)
                        .Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            // presentFutureIndicative receives the Indicatif futur simple line.
            String[] presentFutureIndicative = null;
            j = rawConjugation.IndexOf("Indicatif futur simple : ");
            if (j != -1)
            {
                presentFutureIndicative = TextTool.Substring(rawConjugation,
                        j + "Indicatif futur simple : ".Length, startIndex).Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] pastSimpleIndicative = null;
            // paître, traire and the three Défectif-only models have no passé simple line; j is -1
            // here and the text is left as it is for the next step.
            j = rawConjugation.IndexOf("Indicatif passé simple : ");
            if (j != -1)
            {
                pastSimpleIndicative = TextTool.Substring(rawConjugation,
                        j + "Indicatif passé simple : ".Length, startIndex).Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] presentSubjonctive = null;
            j = rawConjugation.IndexOf("Subjonctif présent : ");
            if (j != -1)
            {
                presentSubjonctive = TextTool.Substring(rawConjugation, j + "Subjonctif présent : ".Length, startIndex)
                        .Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] imperfectSubjonctive = null;
            // Absent in paître, traire, bruire, frire and the three Défectif-only models, so their
            // imperfect subjunctive list ends up empty.
            j = rawConjugation.IndexOf("Subjonctif imparfait : ");
            if (j != -1)
            {
                imperfectSubjonctive = TextTool.Substring(rawConjugation,
                        j + "Subjonctif imparfait : ".Length, startIndex).Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] presentConditional = null;
            j = rawConjugation.IndexOf("Conditionnel présent : ");
            if (j != -1)
            {
                presentConditional = TextTool.Substring(rawConjugation, j + "Conditionnel présent : ".Length,
                        startIndex).Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            // conditionalPast receives the Impératif line, and outConditionalPast below receives
            // the imperative endings. pouvoir, échoir and the three Défectif-only models have no
            // such line.
            String[] conditionalPast = null;
            j = rawConjugation.IndexOf("Impératif : ");
            if (j != -1)
            {
                conditionalPast = TextTool.Substring(rawConjugation, j + "Impératif : ".Length, startIndex)
                        .Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] presentParticiple = null;
            // falloir has no present participle line; messeoir and seoir do.
            j = rawConjugation.IndexOf("Participe présent : ");
            if (j != -1)
            {
                presentParticiple = TextTool.Substring(rawConjugation, j + "Participe présent : ".Length, startIndex)
                        .Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            String[] pastParticiple = null;
            // messeoir and seoir have no past participle line; falloir does.
            j = rawConjugation.IndexOf("Participe passé : ");
            if (j != -1)
            {
                pastParticiple = TextTool.Substring(rawConjugation, j + "Participe passé : ".Length, startIndex)
                        .Split(' ');
                rawConjugation = rawConjugation.Substring(startIndex + 1);
            }

            startIndex = rawConjugation.IndexOf('\n');
            // Défectif is the last section, so no line is dropped after it. Only falloir, messeoir
            // and seoir carry this label. Without a trailing newline here, IndexOf would return -1
            // for the end bound.
            String[] defective = null;
            j = rawConjugation.IndexOf("Défectif : ");
            if (j != -1)
            {
                defective = TextTool.Substring(rawConjugation, j + "Défectif : ".Length, startIndex)
                        .Split(' ');
            }

            // Starts from the full base word length; each getFixedWordLength call can only lower
            // it.
            int terminationLength = baseWord.Length;
            // Upper-casing lets the lowercase base word line up letter by letter with the
            // uppercase tables; both sides then pass through TextTool.RemoveAccentuation before
            // they are compared.
            string normalizedWord
                    = TextTool.RemoveAccentuation(baseWord.ToUpper());

            // The order of these calls does not change the result, since each one only takes a
            // minimum. Every array that is cut below passes through here first, which keeps each
            // later Substring(terminationLength) within that form's length.
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, infinitive);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, presentIndicative);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, imperfectIndicative);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, presentFutureIndicative);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, pastSimpleIndicative);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, presentSubjonctive);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, imperfectSubjonctive);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, presentConditional);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, conditionalPast);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, presentParticiple);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, pastParticiple);
            terminationLength = getFixedWordLength(terminationLength,
                    normalizedWord, defective);

            // The assertion limits the Infinitif line to one or two words; ficher is the two-word
            // case, giving the endings E and ER.
            List<String> outInfinitive = new List<String>();
            AssertTool.AssertIsTrue(
                    infinitive.Length == 1 || infinitive.Length == 2);
            outInfinitive.Add(
                    infinitive[0].Substring(terminationLength));
            if (infinitive.Length == 2)
            {
                outInfinitive.Add(
                        infinitive[1].Substring(terminationLength));
            }

            // The present indicative's word count picks the layout. Two, four and six words are
            // copied in order. Five words become six entries with the first repeated (AIME AIME
            // AIMES…). Eight become nine, repeating only the first word of the first five. Ten
            // become twelve: two groups of five, each with its first word repeated. Other counts
            // fail the AssertTool.AssertIsTrue check.
            List<String> outPresent = new List<String>();
            if (presentIndicative != null)
            {
                AssertTool.AssertIsTrue(presentIndicative.Length == 2
                        || presentIndicative.Length == 4
                        || presentIndicative.Length == 5
                        || presentIndicative.Length == 6
                        || presentIndicative.Length == 8
                        || presentIndicative.Length == 10);
                outPresent.Add(
                        presentIndicative[0].Substring(terminationLength));
                // True for 5, 8 and 10 words; those layouts repeat the first word in the second
                // slot.
                if (presentIndicative.Length != 6 && presentIndicative.Length != 4
                        && presentIndicative.Length != 2)
                {
                    outPresent.Add(
                            presentIndicative[0].Substring(terminationLength));
                }
                outPresent.Add(
                        presentIndicative[1].Substring(terminationLength));
                if (presentIndicative.Length > 2)
                {
                    outPresent.Add(
                            presentIndicative[2].Substring(terminationLength));
                    outPresent.Add(
                            presentIndicative[3].Substring(terminationLength));
                    if (presentIndicative.Length > 4)
                    {
                        outPresent.Add(
                                presentIndicative[4].Substring(terminationLength));
                        // Six words make the sixth word the last entry; déchoir's DÉCHET is stored
                        // this way.
                        if (presentIndicative.Length == 6)
                        {
                            outPresent.Add(
                                    presentIndicative[5].Substring(terminationLength));
                        }
                        else if (presentIndicative.Length == 8)
                        {
                            // Eight words: the second spelling group adds its three words once
                            // each, without repeating its first.
                            outPresent.Add(
                                    presentIndicative[5].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[6].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[7].Substring(terminationLength));
                        }
                        else if (presentIndicative.Length == 10)
                        {
                            // Ten words: the sixth word is added twice, matching the doubling of
                            // the first word in the first group.
                            outPresent.Add(
                                    presentIndicative[5].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[5].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[6].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[7].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[8].Substring(terminationLength));
                            outPresent.Add(
                                    presentIndicative[9].Substring(terminationLength));
                        }
                    }
                }
            }

            // The imperfect indicative accepts four, five or ten words. Four are copied in order,
            // five become six with the first word repeated, and ten become twelve with the first
            // word of each five-word group repeated.
            List<String> outImperfect = new List<String>();
            if (imperfectIndicative != null)
            {
                AssertTool.AssertIsTrue(imperfectIndicative.Length == 4
                        || imperfectIndicative.Length == 5
                        || imperfectIndicative.Length == 10);
                outImperfect.Add(
                        imperfectIndicative[0].Substring(terminationLength));
                // Skipped only for four-word lines, whose words are copied one per entry.
                if (imperfectIndicative.Length != 4)
                {
                    outImperfect.Add(
                            imperfectIndicative[0].Substring(terminationLength));
                }
                outImperfect.Add(
                        imperfectIndicative[1].Substring(terminationLength));
                outImperfect.Add(
                        imperfectIndicative[2].Substring(terminationLength));
                outImperfect.Add(
                        imperfectIndicative[3].Substring(terminationLength));
                if (imperfectIndicative.Length > 4)
                {
                    outImperfect.Add(
                            imperfectIndicative[4].Substring(terminationLength));
                    if (imperfectIndicative.Length == 10)
                    {
                        // Ten words: the second group of five is expanded the same way, with the
                        // sixth word added twice.
                        outImperfect.Add(
                                imperfectIndicative[5].Substring(terminationLength));
                        outImperfect.Add(
                                imperfectIndicative[5].Substring(terminationLength));
                        outImperfect.Add(
                                imperfectIndicative[6].Substring(terminationLength));
                        outImperfect.Add(
                                imperfectIndicative[7].Substring(terminationLength));
                        outImperfect.Add(
                                imperfectIndicative[8].Substring(terminationLength));
                        outImperfect.Add(
                                imperfectIndicative[9].Substring(terminationLength));
                    }
                }
            }

            // Future words are never repeated or reordered. Four, six, eight or twelve words give
            // the same number of entries; each deeper branch only adds the next pair or group of
            // four.
            List<String> outPresentFuture = new List<String>();
            if (presentFutureIndicative != null)
            {
                AssertTool.AssertIsTrue(presentFutureIndicative.Length == 4
                        || presentFutureIndicative.Length == 6
                        || presentFutureIndicative.Length == 8
                        || presentFutureIndicative.Length == 12);
                outPresentFuture.Add(presentFutureIndicative[0]
                        .Substring(terminationLength));
                outPresentFuture.Add(presentFutureIndicative[1]
                        .Substring(terminationLength));
                outPresentFuture.Add(presentFutureIndicative[2]
                        .Substring(terminationLength));
                outPresentFuture.Add(presentFutureIndicative[3]
                        .Substring(terminationLength));
                if (presentFutureIndicative.Length > 4)
                {
                    outPresentFuture.Add(presentFutureIndicative[4]
                            .Substring(terminationLength));
                    outPresentFuture.Add(presentFutureIndicative[5]
                            .Substring(terminationLength));
                    if (presentFutureIndicative.Length >= 8)
                    {
                        outPresentFuture.Add(presentFutureIndicative[6]
                                .Substring(terminationLength));
                        outPresentFuture.Add(presentFutureIndicative[7]
                                .Substring(terminationLength));
                        if (presentFutureIndicative.Length == 12)
                        {
                            outPresentFuture.Add(presentFutureIndicative[8]
                                    .Substring(terminationLength));
                            outPresentFuture.Add(presentFutureIndicative[9]
                                    .Substring(terminationLength));
                            outPresentFuture.Add(presentFutureIndicative[10]
                                    .Substring(terminationLength));
                            outPresentFuture.Add(presentFutureIndicative[11]
                                    .Substring(terminationLength));
                        }
                    }
                }
            }

            // The passé simple accepts 2, 4, 5, 6 or 10 words. Two become three and five become
            // six, with the first word repeated first. Four and six are copied in order. Ten
            // become twelve, with each group ordered first, second, first, third, fourth, fifth.
            List<String> outPastSimple = new List<String>();
            if (pastSimpleIndicative != null)
            {
                AssertTool.AssertIsTrue(pastSimpleIndicative.Length == 2
                        || pastSimpleIndicative.Length == 4
                        || pastSimpleIndicative.Length == 5
                        || pastSimpleIndicative.Length == 6
                        || pastSimpleIndicative.Length == 10);
                outPastSimple.Add(
                        pastSimpleIndicative[0].Substring(terminationLength));
                // Repeats the first word immediately only for two- and five-word lines.
                if (pastSimpleIndicative.Length != 6
                        && pastSimpleIndicative.Length != 4
                        && pastSimpleIndicative.Length != 10)
                {
                    outPastSimple.Add(
                            pastSimpleIndicative[0].Substring(terminationLength));
                }
                outPastSimple.Add(
                        pastSimpleIndicative[1].Substring(terminationLength));
                // Ten-word lines place the repeat after the second word instead, as luire's LUIS
                // LUIT LUIS shows.
                if (pastSimpleIndicative.Length == 10)
                {
                    outPastSimple.Add(
                            pastSimpleIndicative[0].Substring(terminationLength));
                }
                if (pastSimpleIndicative.Length > 2)
                {
                    outPastSimple.Add(
                            pastSimpleIndicative[2].Substring(terminationLength));
                    outPastSimple.Add(
                            pastSimpleIndicative[3].Substring(terminationLength));
                    if (pastSimpleIndicative.Length > 4)
                    {
                        outPastSimple.Add(
                                pastSimpleIndicative[4].Substring(terminationLength));
                        if (pastSimpleIndicative.Length >= 6)
                        {
                            outPastSimple.Add(
                                    pastSimpleIndicative[5].Substring(terminationLength));
                            // With the sixth word already added above, this completes the second
                            // group as sixth, seventh, sixth, eighth, ninth, tenth, the same
                            // pattern as the first group.
                            if (pastSimpleIndicative.Length == 10)
                            {
                                outPastSimple.Add(
                                        pastSimpleIndicative[6].Substring(terminationLength));
                                outPastSimple.Add(
                                        pastSimpleIndicative[5].Substring(terminationLength));
                                outPastSimple.Add(
                                        pastSimpleIndicative[7].Substring(terminationLength));
                                outPastSimple.Add(
                                        pastSimpleIndicative[8].Substring(terminationLength));
                                outPastSimple.Add(
                                        pastSimpleIndicative[9].Substring(terminationLength));
                            }
                        }
                    }
                }
            }

            // In the subjunctive present the first two words always come first, then the first
            // word again unless the line has four or six words. Two words give three entries, five
            // give six (AIME AIMES AIME…) and eight give nine. Ten give twelve, with the second
            // group repeating its sixth word after the seventh.
            List<String> outPresentSubjonctive = new List<String>();
            if (presentSubjonctive != null)
            {
                AssertTool.AssertIsTrue(presentSubjonctive.Length == 2
                        || presentSubjonctive.Length == 4
                        || presentSubjonctive.Length == 5
                        || presentSubjonctive.Length == 6
                        || presentSubjonctive.Length == 8
                        || presentSubjonctive.Length == 10);
                outPresentSubjonctive.Add(presentSubjonctive[0]
                        .Substring(terminationLength));
                outPresentSubjonctive.Add(presentSubjonctive[1]
                        .Substring(terminationLength));
                // Unlike the present indicative, a two-word line also gets this repeat, as
                // échoir's ÉCHOIE ÉCHOIENT ÉCHOIE shows.
                if (presentSubjonctive.Length != 6 && presentSubjonctive.Length != 4)
                {
                    outPresentSubjonctive.Add(presentSubjonctive[0]
                            .Substring(terminationLength));
                }
                if (presentSubjonctive.Length > 2)
                {
                    outPresentSubjonctive.Add(presentSubjonctive[2]
                            .Substring(terminationLength));
                    outPresentSubjonctive.Add(presentSubjonctive[3]
                            .Substring(terminationLength));
                    if (presentSubjonctive.Length > 4)
                    {
                        outPresentSubjonctive.Add(presentSubjonctive[4]
                                .Substring(terminationLength));
                        if (presentSubjonctive.Length == 6)
                        {
                            outPresentSubjonctive.Add(presentSubjonctive[5]
                                    .Substring(terminationLength));
                        }
                        else if (presentSubjonctive.Length == 8)
                        {
                            // Eight words: the second spelling group's three words follow once
                            // each.
                            outPresentSubjonctive.Add(presentSubjonctive[5]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[6]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[7]
                                    .Substring(terminationLength));
                        }
                        else if (presentSubjonctive.Length == 10)
                        {
                            // Ten words: sixth, seventh, sixth again, then the rest, mirroring the
                            // first group.
                            outPresentSubjonctive.Add(presentSubjonctive[5]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[6]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[5]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[7]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[8]
                                    .Substring(terminationLength));
                            outPresentSubjonctive.Add(presentSubjonctive[9]
                                    .Substring(terminationLength));
                        }
                    }
                }
            }

            // The imperfect subjunctive is copied in order with no repeats. One, two, four or six
            // words are accepted, and each nested check adds the next words only when they exist.
            List<String> outImperfectSubjonctive = new List<String>();
            if (imperfectSubjonctive != null)
            {
                AssertTool.AssertIsTrue(imperfectSubjonctive.Length == 1
                        || imperfectSubjonctive.Length == 2
                        || imperfectSubjonctive.Length == 4
                        || imperfectSubjonctive.Length == 6);
                outImperfectSubjonctive.Add(
                        imperfectSubjonctive[0].Substring(terminationLength));
                if (imperfectSubjonctive.Length > 1)
                {
                    outImperfectSubjonctive.Add(
                            imperfectSubjonctive[1].Substring(terminationLength));
                    if (imperfectSubjonctive.Length > 2)
                    {
                        outImperfectSubjonctive.Add(
                                imperfectSubjonctive[2].Substring(terminationLength));
                        outImperfectSubjonctive.Add(
                                imperfectSubjonctive[3].Substring(terminationLength));
                        if (imperfectSubjonctive.Length > 4)
                        {
                            outImperfectSubjonctive.Add(
                                    imperfectSubjonctive[4].Substring(terminationLength));
                            outImperfectSubjonctive.Add(
                                    imperfectSubjonctive[5].Substring(terminationLength));
                        }
                    }
                }
            }

            // The present conditional accepts 4, 5, 8 or 10 words. Four and eight are copied in
            // order, five become six with the first word repeated, and ten become twelve with the
            // first word of each group of five repeated.
            List<String> outPresentConditional = new List<String>();
            if (presentConditional != null)
            {
                AssertTool.AssertIsTrue(presentConditional.Length == 4
                        || presentConditional.Length == 5
                        || presentConditional.Length == 8
                        || presentConditional.Length == 10);
                outPresentConditional.Add(
                        presentConditional[0].Substring(terminationLength));
                // Only five- and ten-word lines repeat the first word here.
                if (presentConditional.Length != 8 && presentConditional.Length != 4)
                {
                    outPresentConditional.Add(
                            presentConditional[0].Substring(terminationLength));
                }
                outPresentConditional.Add(
                        presentConditional[1].Substring(terminationLength));
                outPresentConditional.Add(
                        presentConditional[2].Substring(terminationLength));
                outPresentConditional.Add(
                        presentConditional[3].Substring(terminationLength));
                if (presentConditional.Length > 4)
                {
                    outPresentConditional.Add(
                            presentConditional[4].Substring(terminationLength));
                    if (presentConditional.Length >= 8)
                    {
                        outPresentConditional.Add(
                                presentConditional[5].Substring(terminationLength));
                        // Ten words: the sixth word is repeated here; eight-word lines such as
                        // compénétrer's are not.
                        if (presentConditional.Length != 8)
                        {
                            outPresentConditional.Add(
                                    presentConditional[5].Substring(terminationLength));
                        }
                        outPresentConditional.Add(
                                presentConditional[6].Substring(terminationLength));
                        outPresentConditional.Add(
                                presentConditional[7].Substring(terminationLength));
                        if (presentConditional.Length == 10)
                        {
                            outPresentConditional.Add(
                                    presentConditional[8].Substring(terminationLength));
                            outPresentConditional.Add(
                                    presentConditional[9].Substring(terminationLength));
                        }
                    }
                }
            }

            // The imperative accepts 1, 2, 3, 4 or 6 words. Up to three words are copied in order,
            // a fourth word is inserted at index 1 rather than appended, and six words are copied
            // in order.
            List<String> outConditionalPast = new List<String>();
            if (conditionalPast != null)
            {
                AssertTool.AssertIsTrue(conditionalPast.Length == 1
                        || conditionalPast.Length == 2
                        || conditionalPast.Length == 3
                        || conditionalPast.Length == 4
                        || conditionalPast.Length == 6);
                outConditionalPast.Add(
                        conditionalPast[0].Substring(terminationLength));
                if (conditionalPast.Length > 1)
                {
                    outConditionalPast.Add(
                            conditionalPast[1].Substring(terminationLength));
                    if (conditionalPast.Length > 2)
                    {
                        outConditionalPast.Add(
                                conditionalPast[2].Substring(terminationLength));
                        if (conditionalPast.Length == 4)
                        {
                            // Insert places the fourth word second: ressayer's RESSAIE RESSAYE
                            // RESSAYONS RESSAYEZ is stored as RESSAIE, RESSAYEZ, RESSAYE,
                            // RESSAYONS.
                            outConditionalPast.Insert(1,
                                    conditionalPast[3].Substring(terminationLength));
                        }
                        else if (conditionalPast.Length == 6)
                        {
                            outConditionalPast.Add(
                                    conditionalPast[3].Substring(terminationLength));
                            outConditionalPast
                                    .Add(conditionalPast[4].Substring(terminationLength));
                            outConditionalPast
                                    .Add(conditionalPast[5].Substring(terminationLength));
                        }
                    }
                }
            }

            // One or two present participle words, copied in order.
            List<String> outPresentParticiple = new List<String>();
            if (presentParticiple != null)
            {
                AssertTool.AssertIsTrue(
                        presentParticiple.Length == 1 || presentParticiple.Length == 2);
                outPresentParticiple
                        .Add(presentParticiple[0].Substring(terminationLength));
                if (presentParticiple.Length == 2)
                {
                    outPresentParticiple
                            .Add(presentParticiple[1].Substring(terminationLength));
                }
            }

            // Past participle words are copied in order. The assertion accepts 1 to 5, 7, 8 or 9
            // words; six is not in that set.
            List<String> outPastParticiple = new List<String>();
            if (pastParticiple != null)
            {
                AssertTool.AssertIsTrue(pastParticiple.Length == 1
                        || pastParticiple.Length == 2
                        || pastParticiple.Length == 3
                        || pastParticiple.Length == 4
                        || pastParticiple.Length == 5
                        || pastParticiple.Length == 7
                        || pastParticiple.Length == 8
                        || pastParticiple.Length == 9);
                outPastParticiple.Add(
                        pastParticiple[0].Substring(terminationLength));
                if (pastParticiple.Length > 1)
                {
                    outPastParticiple.Add(
                            pastParticiple[1].Substring(terminationLength));
                    if (pastParticiple.Length > 2)
                    {
                        outPastParticiple.Add(
                                pastParticiple[2].Substring(terminationLength));
                        if (pastParticiple.Length > 3)
                        {
                            outPastParticiple.Add(
                                    pastParticiple[3].Substring(terminationLength));
                            if (pastParticiple.Length > 4)
                            {
                                outPastParticiple.Add(
                                        pastParticiple[4].Substring(terminationLength));
                                // Positions six and seven are added together, so this nesting
                                // relies on the line never having exactly six words, which the
                                // assertion above excludes.
                                if (pastParticiple.Length >= 7)
                                {
                                    outPastParticiple.Add(
                                            pastParticiple[5].Substring(terminationLength));
                                    outPastParticiple.Add(
                                            pastParticiple[6].Substring(terminationLength));
                                    if (pastParticiple.Length >= 8)
                                    {
                                        outPastParticiple.Add(
                                                pastParticiple[7].Substring(terminationLength));
                                        if (pastParticiple.Length >= 9)
                                        {
                                            outPastParticiple.Add(pastParticiple[8]
                                                    .Substring(terminationLength));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Defective words have no fixed layout: each word is cut and added in order, however
            // many there are.
            List<String> outDefective = new List<String>();
            if (defective != null)
            {
                foreach (String b in defective)
                {
                    outDefective.Add(b.Substring(terminationLength));
                }
            }

            // The constructor receives the unmodified lowercase base word, the stem length and
            // twelve ending lists. A section missing from the block gives an empty list, never
            // null.
            return new VerbConjugation(baseWord,
                    terminationLength, outInfinitive, outPresent, outImperfect,
                    outPresentFuture, outPastSimple, outPresentSubjonctive,
                    outImperfectSubjonctive, outPresentConditional, outConditionalPast,
                    outPresentParticiple, outPastParticiple, outDefective);
        }

        /// <summary>
        /// Returns the length of the longest prefix that the normalized base word shares with every
        /// word in conjugations, never more than the incoming terminationLength. A null array
        /// leaves the length unchanged. For AIMER with the words AIME and AIMONS it goes from 5 to
        /// 4 (AIME has four letters), then to 3 (O against E at index 3).
        /// </summary>
        private static int getFixedWordLength(int terminationLength,
                                              string baseWord, string[] conjugations)
        {
            if (conjugations != null)
            {
                foreach (String s in conjugations)
                {
                    // Capping at the word's length first means the later
                    // Substring(terminationLength) in BuildAllConj never runs past a form. An
                    // empty word, which Split(' ') yields for a doubled or trailing space, would
                    // drive the length to 0.
                    terminationLength = Math.Min(terminationLength, s.Length);
                    // Only the copy used for comparison is normalized; BuildAllConj later cuts the
                    // raw form, accents included.
                    String normalizedS = TextTool.RemoveAccentuation(s);
                    for (int i = 0; i < terminationLength; i++)
                    {
                        // Letters are compared after normalization on both sides, so an accented
                        // letter in a form matches the base word only if
                        // TextTool.RemoveAccentuation maps both to the same character.
                        if (baseWord[i] != normalizedS[i])
                        {
                            // The first mismatch ends the shared prefix, and the loop stops there
                            // because later letters cannot extend it.
                            terminationLength = Math.Min(terminationLength, i);
                            break;
                        }
                    }
                }
            }
            return terminationLength;
        }

        /// <summary>
        /// Looks up the model for conjugationID, which triggers the lazy build on first use. It
        /// then forwards the ID, the caller's set, the infinitive and the invPastPart flag to
        /// VerbConjugation.conjugate. An ID missing from the table throws KeyNotFoundException
        /// inside getConjugation, before the null assertion runs.
        /// </summary>
        public static void conjugate(ISet<string> outAllWords, string verbInfinitive,
                                     int conjugationID, bool invPastPart)
        {
            var conjugation = getConjugation(conjugationID);
            AssertTool.AssertNotNull(conjugation);
            conjugation.conjugate(conjugationID, outAllWords,
                    verbInfinitive, invPastPart);
        }

        /// <summary>
        /// Looks up the model by ID through the lazy accessor and returns what its getBaseVerb
        /// gives; that model was constructed with the lowercase base word passed to BuildAllConj.
        /// An unknown ID throws KeyNotFoundException, as in getConjugation.
        /// </summary>
        public static string getBaseWord(int conjugationID)
        {
            return GetInitConjugations()[conjugationID].getBaseVerb();
        }
    }
}
