/*
 * Converts between WordInfo usage and domain tags and the abbreviated French labels printed in
 * definitions. getAbbrv maps a value to its label through a switch. getFromAbbrv finds the value
 * for a label by calling getAbbrv on every enum member, in the order Enum.GetValues returns them.
 * Both end in AssertTool.ShouldNotBeCalled when nothing matches, then return null or VX
 * respectively.
 */
using System;
using UnityEngine;


namespace Definitions {
public static class WordInfoHelper
{
    public static String getAbbrv(WordInfo wordInfo) {
        // Labels keep French accents and capitals even though the enum names are plain uppercase
        // ASCII, so ECON maps to "Écon.". Almost every label ends in a period.
        switch (wordInfo) {
            case WordInfo.VX:
                return("Vx.");
            case WordInfo.QUEB:
                return("Québ.");
            case WordInfo.HELV:
                return("Helv.");
            case WordInfo.BELG:
                return("Belg.");
            case WordInfo.LUXEMB:
                return("Luxemb.");
            // TRADEMARK is the one label wrapped in parentheses instead of abbreviated, so
            // getFromAbbrv must receive it with the parentheses.
            case WordInfo.TRADEMARK:
                return("(Nom déposé)");
            case WordInfo.FAM:
                return("Fam.");
            case WordInfo.REL:
                return("Rel.");
            case WordInfo.PEJ:
                return("Péj.");
            case WordInfo.GEOL:
                return("Géol.");
            case WordInfo.ZOOL:
                return("Zool.");
            case WordInfo.PSYCH:
                return("Psych.");
            case WordInfo.LING:
                return("Ling.");
            case WordInfo.TECHN:
                return("Techn.");
            case WordInfo.POL:
                return("Pol.");
            case WordInfo.OPT:
                return("Opt.");
            case WordInfo.AFR:
                return("Afr.");
            // Several labels contain spaces, such as the two law variants and CH_DE_F. Callers
            // must therefore pass the whole label, not a single token.
            case WordInfo.DR_ANC:
                return("Dr. anc.");
            case WordInfo.DR_ROM:
                return("Dr. rom.");
            case WordInfo.DR:
                return("Dr.");
            case WordInfo.MED:
                return("Méd.");
            case WordInfo.MAR:
                return("Mar.");
            case WordInfo.BIOL:
                return("Biol.");
            case WordInfo.HIST:
                return("Hist.");
            case WordInfo.CHIR:
                return("Chir.");
            case WordInfo.ANC:
                return("Anc.");
            case WordInfo.MATH:
                return("Math.");
            case WordInfo.CHIM:
                return("Chim.");
            case WordInfo.ASTR:
                return("Astr.");
            case WordInfo.BOT:
                return("Bot.");
            case WordInfo.PHARM:
                return("Pharm.");
            case WordInfo.AGR:
                return("Agr.");
            case WordInfo.PHILOS:
                return("Philos.");
            case WordInfo.LOG:
                return("Log.");
            case WordInfo.BIOCHIM:
                return("Biochim.");
            // ANTIQ_ROM, ANTIQ_GR and ANTIQ share the prefix "Antiq.". Because lookup compares
            // whole strings, "Antiq." resolves only to ANTIQ, just as "Dr." resolves only to DR.
            case WordInfo.ANTIQ_ROM:
                return("Antiq. rom.");
            case WordInfo.ANTIQ_GR:
                return("Antiq. gr.");
            case WordInfo.ANTIQ:
                return("Antiq.");
            case WordInfo.ANAT:
                return("Anat.");
            case WordInfo.INF:
                return("Inf.");
            case WordInfo.GEOGR:
                return("Géogr.");
            case WordInfo.LITT:
                return("Litt.");
            case WordInfo.ARCHEOL:
                return("Archéol.");
            case WordInfo.RHET:
                return("Rhét.");
            case WordInfo.ARG:
                return("Arg.");
            case WordInfo.ECON:
                return("Écon.");
            case WordInfo.PHON:
                return("Phon.");
            case WordInfo.MUS:
                return("Mus.");
            case WordInfo.FIN:
                return("Fin.");
            case WordInfo.MEDIEV:
                return("Médiév.");
            case WordInfo.ELECTR:
                return("Électr.");
            case WordInfo.ARCH:
                return("Arch.");
            case WordInfo.HIPP:
                return("Hipp.");
            case WordInfo.HER:
                return("Hér.");
            case WordInfo.PHYS:
                return("Phys.");
            case WordInfo.PHOT:
                return("Phot.");
            case WordInfo.MIN:
                return("Min.");
            case WordInfo.SP:
                return("Sp.");
            case WordInfo.SEN:
                return("Sén.");
            case WordInfo.AERON:
                return("Aéron.");
            case WordInfo.ELECTRON:
                return("Électron.");
            case WordInfo.MIL:
                return("Mil.");
            case WordInfo.PHYSIOL:
                return("Physiol.");
            case WordInfo.IMPR:
                return("Impr.");
            case WordInfo.MEC:
                return("Méc.");
            case WordInfo.ANTHR:
                return("Anthr.");
            case WordInfo.BX_ARTS:
                return("Bx-arts.");
            case WordInfo.POET:
                return("Poét.");
            case WordInfo.CIN:
                return("Cin.");
            case WordInfo.FEOD:
                return("Féod.");
            case WordInfo.ETHN:
                return("Ethn.");
            case WordInfo.STAT:
                return("Stat.");
            case WordInfo.VET:
                return("Vét.");
            case WordInfo.CH_DE_F:
                return("Ch. de f.");
            case WordInfo.MET:
                return("Mét.");
            case WordInfo.TAUR:
                return("Taur.");
            case WordInfo.CAM:
                return("Cam.");
            case WordInfo.VEN:
                return("Vén.");
            case WordInfo.METEOR:
                return("Météor.");
            case WordInfo.TEXT:
                return("Text.");
            case WordInfo.CHOR:
                return("Chor.");
            case WordInfo.RACISTE:
                return("Raciste.");
            case WordInfo.REG:
                return("Rég.");
        }
        // Reached only for a value without a case. After the assertion the method returns null.
        Tools.AssertTool.ShouldNotBeCalled();
        return null;
    }

    /// <summary>
    /// Matching is exact and case-sensitive through String.Equals. Since labels are distinct, at
    /// most one member matches.
    /// </summary>
    public static WordInfo getFromAbbrv(String abbrv) {
        var wordInfos = (WordInfo[]) Enum.GetValues(typeof(WordInfo));
        foreach (var wordInfo in wordInfos) {
            if (getAbbrv(wordInfo).Equals(abbrv)) {
                return wordInfo;
            }
        }
        // When no label matches, VX is returned after the assertion.
        Tools.AssertTool.ShouldNotBeCalled();
        return WordInfo.VX;
    }


}

}
