#!/usr/bin/env bash
# Stand-in for what the testing software's installation writes to the registry: the unit tables
# under ModuleDeclare.UnitsRegistryRoot (read by ModuleFunction.LoadUnitsFromRegistry /
# ReleaseRegistryUnit / TryGetUnitFromRegistry / GetSystemLanuageID in
# src/Infrastructure/DbHelper/ModuleFunction.cs). Written for Mono's registry store, which keeps
# a key as a folder (lower-cased path) with a values.xml:
#   <root key folder>/{lang}/{unitClass}/values.xml
# holding string values "0","1",... each "name,coefficient,offset", and the value Language in
#   <root key folder>/values.xml
#
# A stored (raw) value v is shown as (v + offset) / coefficient, so the coefficient is the size of
# the unit in the base unit the test data are stored in: N, mm, s, MPa (= N/mm²), mm/mm (strain),
# mm², °C. The program takes the first language of its fallback order (requested, 0, 1, 8, 7)
# that has any unit class, so every language gets the full set. The unit index of a unit is the
# same in every language (the database stores only class + index).
#
# Unit classes (ModuleDeclare.UNIT_*): 2 time, 3 length, 4 length rate, 6 force, 7 force rate,
# 8 stress, 9 stress rate, 10 strain, 11 strain rate, 15 temperature, 18 area.
#
# Usage: make-units-registry.sh [LANGUAGE]
#   LANGUAGE  value written to Units\Language (0 zh-CN, 1 en-US, 7 pl-PL, 8 ru-RU); default 1.
#             The program uses it when started without --lang=N.
# Env: MONO_REGISTRY_ROOT  store root (default ~/.mono/registry/CurrentUser).
set -euo pipefail

language="${1:-1}"
case "$language" in
    ''|*[!0-9]*) echo "usage: $0 [LANGUAGE-ID]" >&2; exit 2 ;;
esac

root="${MONO_REGISTRY_ROOT:-$HOME/.mono/registry/CurrentUser}"
units="$root/software/elvodex/testready/units"

xml_escape() {
    local s="$1"
    s="${s//&/&amp;}"; s="${s//</&lt;}"; s="${s//>/&gt;}"
    s="${s//\"/&quot;}"; s="${s//\'/&apos;}"
    printf '%s' "$s"
}

# write_values DIR TYPE NAME=VALUE...   (one values.xml, Mono's layout)
write_values() {
    local dir="$1" type="$2"; shift 2
    mkdir -p "$dir"
    {
        echo "<values>"
        local pair
        for pair in "$@"; do
            printf '<value name="%s"\ntype="%s">%s</value>\n' \
                "$(xml_escape "${pair%%=*}")" "$type" "$(xml_escape "${pair#*=}")"
        done
        echo "</values>"
    } > "$dir/values.xml"
}

# unit_class LANG CLASS "name,coeff,offset"...   -> values "0","1",...
unit_class() {
    local lang="$1" cls="$2"; shift 2
    local args=() i=0 u
    for u in "$@"; do
        args+=("$i=$u")
        i=$((i + 1))
    done
    write_values "$units/$lang/$cls" string "${args[@]}"
}

# Latin symbols: Chinese (0), English (1) and Polish (7) installations use the SI symbols.
latin_units() {
    local l="$1"
    unit_class "$l" 2  "s,1,0" "min,60,0" "h,3600,0" "ms,0.001,0"
    unit_class "$l" 3  "mm,1,0" "cm,10,0" "m,1000,0" "μm,0.001,0" "in,25.4,0"
    unit_class "$l" 4  "mm/s,1,0" "mm/min,0.01666667,0" "m/min,16.66667,0" "in/min,0.4233333,0"
    unit_class "$l" 6  "N,1,0" "kN,1000,0" "kgf,9.80665,0" "lbf,4.448222,0"
    unit_class "$l" 7  "N/s,1,0" "kN/s,1000,0" "N/min,0.01666667,0"
    unit_class "$l" 8  "MPa,1,0" "N/mm²,1,0" "kPa,0.001,0" "GPa,1000,0" "psi,0.006894757,0" "ksi,6.894757,0"
    unit_class "$l" 9  "MPa/s,1,0" "N/mm²/s,1,0" "kPa/s,0.001,0"
    unit_class "$l" 10 "%,0.01,0" "mm/mm,1,0" "με,0.000001,0"
    unit_class "$l" 11 "1/s,1,0" "%/s,0.01,0" "1/min,0.01666667,0"
    unit_class "$l" 15 "°C,1,0" "°F,0.5555556,17.77778" "K,1,273.15"
    unit_class "$l" 18 "mm²,1,0" "cm²,100,0" "m²,1000000,0" "in²,645.16,0"
}

# Russian (8) installation: Cyrillic symbols, same order and factors.
russian_units() {
    local l="$1"
    unit_class "$l" 2  "с,1,0" "мин,60,0" "ч,3600,0" "мс,0.001,0"
    unit_class "$l" 3  "мм,1,0" "см,10,0" "м,1000,0" "мкм,0.001,0" "дюйм,25.4,0"
    unit_class "$l" 4  "мм/с,1,0" "мм/мин,0.01666667,0" "м/мин,16.66667,0" "дюйм/мин,0.4233333,0"
    unit_class "$l" 6  "Н,1,0" "кН,1000,0" "кгс,9.80665,0" "фунт-сила,4.448222,0"
    unit_class "$l" 7  "Н/с,1,0" "кН/с,1000,0" "Н/мин,0.01666667,0"
    unit_class "$l" 8  "МПа,1,0" "Н/мм²,1,0" "кПа,0.001,0" "ГПа,1000,0" "psi,0.006894757,0" "ksi,6.894757,0"
    unit_class "$l" 9  "МПа/с,1,0" "Н/мм²/с,1,0" "кПа/с,0.001,0"
    unit_class "$l" 10 "%,0.01,0" "мм/мм,1,0" "мкм/м,0.000001,0"
    unit_class "$l" 11 "1/с,1,0" "%/с,0.01,0" "1/мин,0.01666667,0"
    unit_class "$l" 15 "°C,1,0" "°F,0.5555556,17.77778" "K,1,273.15"
    unit_class "$l" 18 "мм²,1,0" "см²,100,0" "м²,1000000,0" "дюйм²,645.16,0"
}

# A fresh install: replace the whole Units subtree, leave the rest of the store alone.
rm -rf "$units"
mkdir -p "$units"
for l in 0 1 7; do
    latin_units "$l"
done
russian_units 8
write_values "$units" string "Language=$language"

echo "unit tables written under $units (languages 0 1 7 8; Language=$language)"
