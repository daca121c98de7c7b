#!/usr/bin/env python3
"""Writes silent placeholder XACT banks for AudioManager (AvatarGame.cs):
sound.xgs (global settings), "Wave Bank.xwb" (in-memory, one short PCM silence)
and "Sound Bank.xsb" (one cue per name in cueNames and musicCueNames).

Little-endian (Windows) XACT 3 layout, content version 46, as read by
MonoGame's AudioEngine, WaveBank and SoundBank. Run: python3 make_banks.py
"""
import os
import struct

OUT = os.path.dirname(os.path.abspath(__file__))
CONTENT_VERSION = 46
WAVE_BANK = "Wave Bank"
SOUND_BANK = "Sound Bank"
VOL_0DB = 180           # XACT volume byte for 0 dB
LOOP_FOREVER = 255

# (cue name, category index, looping), in the order of AudioManager.cueNames
# then musicCueNames. Category 1 is Default, 2 is Music.
CUES = [(name, 1, False) for name in (
    "hit", "woosh_light", "woosh_heavy", "coin_drop", "bell_start", "mat_slam",
    "mat_stomp", "rope_bounce")]
CUES += [("crowd_noise", 1, True), ("backyard_noise", 1, True)]
CUES += [(name, 1, False) for name in ("count_1", "count_2", "count_3")]
CUES += [("music_menu", 2, True), ("music_fight", 2, True)]

# Categories: name, parent (0xFFFF = none), visibility flags (1 background music, 2 public).
CATEGORIES = [("Global", 0xFFFF, 2), ("Default", 0, 2), ("Music", 0, 3)]
# Variables Cue.Apply3D sets: flags (1 public, 4 per cue instance, 8 reserved), init, min, max.
VARIABLES = [("Distance", 0x0D, 0.0, 0.0, 3.402823e38),
             ("OrientationAngle", 0x0D, 0.0, 0.0, 180.0)]

RATE, SILENCE_MS = 22050, 100
SILENCE = bytes(RATE * SILENCE_MS // 1000 * 2)   # mono 16-bit samples


def pad(data, size):
    return data + bytes(size - len(data))


def names_block(names, start):
    """Name index (u32 name offset, u16 0xFFFF per name), then the names, zero-terminated."""
    index, text, at = b"", b"", start + 6 * len(names)
    for n in names:
        index += struct.pack("<IH", at + len(text), 0xFFFF)
        text += n.encode("ascii") + b"\0"
    return index + text


def global_settings():
    head = 77
    cats = b"".join(struct.pack("<BHHBHBB", 255, 0, 0, 0, parent, VOL_0DB, vis)
                    for _, parent, vis in CATEGORIES)
    vars_ = b"".join(struct.pack("<Bfff", flags, init, lo, hi)
                     for _, flags, init, lo, hi in VARIABLES)
    cat_index = head + len(cats) + len(vars_)
    cat_names = names_block([c[0] for c in CATEGORIES], cat_index)
    var_index = cat_index + len(cat_names)
    var_names = names_block([v[0] for v in VARIABLES], var_index)
    header = b"XGSF" + struct.pack("<HHHQB", CONTENT_VERSION, 42, 0, 0, 3)
    header += struct.pack("<7H", len(CATEGORIES), len(VARIABLES), 0, 0, 0, 0, 0)
    header += struct.pack("<11I", head, head + len(cats), cat_index, cat_index,
                          var_index, var_index, cat_index + 6 * len(CATEGORIES),
                          var_index + 6 * len(VARIABLES), 0, 0, 0)
    assert len(header) == head
    return header + cats + vars_ + cat_names + var_names


def wave_bank():
    head, bank_data, entry_size, align = 52, 96, 24, 4
    meta_at = head + bank_data
    data_at = meta_at + entry_size
    # Format: PCM tag 0, 1 channel, rate, block align 2, 16 bits (bit 31).
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    samples = len(SILENCE) // 2
    entry = struct.pack("<IIIIII", samples << 4, fmt, 0, len(SILENCE), 0, 0)
    header = b"WBND" + struct.pack("<II", CONTENT_VERSION, 44)
    header += struct.pack("<10I", head, bank_data, meta_at, len(entry),
                          0, 0, 0, 0, data_at, len(SILENCE))
    data = struct.pack("<II", 0, 1) + pad(WAVE_BANK.encode("ascii"), 64)
    data += struct.pack("<IIIIQ", entry_size, 64, align, 0, 0)
    return header + data + entry + SILENCE


def sound(category, loop, at):
    """The sound entry written at offset `at`. A one-shot sound plays track 0
    directly; a looping one has one track whose Play Wave event loops forever."""
    if not loop:
        return struct.pack("<BHBhBHHB", 0, category, VOL_0DB, 0, 0, 12, 0, 0)
    head = struct.pack("<BHBhBHB", 1, category, VOL_0DB, 0, 0, 36, 1)
    track = struct.pack("<BIHH", VOL_0DB, at + 19, 0, 0)  # events follow the track
    events = struct.pack("<BIHBBHBBHH", 1, 1, 0, 0xFF, 0, 0, 0, LOOP_FOREVER, 0, 0)
    return head + track + events


def sound_bank():
    head = 74 + 64
    kinds = sorted({(cat, loop) for _, cat, loop in CUES})
    sounds_at, sounds, where = head + 64, b"", {}
    for kind in kinds:
        where[kind] = sounds_at + len(sounds)
        sounds += sound(*kind, where[kind])
    cues_at = sounds_at + len(sounds)
    cues = b"".join(struct.pack("<BI", 4, where[(cat, loop)]) for _, cat, loop in CUES)
    index_at = cues_at + len(cues)
    names = names_block([c[0] for c in CUES], index_at)
    names_at = index_at + 6 * len(CUES)
    header = b"SDBK" + struct.pack("<HHHQB", CONTENT_VERSION, 43, 0, 0, 1)
    header += struct.pack("<HHHHBHHH", len(CUES), 0, 0, 0, 1, len(kinds),
                          len(names) - 6 * len(CUES), 0)
    header += struct.pack("<iiiiiiiiii", cues_at, -1, names_at, -1, -1, -1,
                          head, -1, index_at, sounds_at)
    header += pad(SOUND_BANK.encode("ascii"), 64)
    assert len(header) == head
    return header + pad(WAVE_BANK.encode("ascii"), 64) + sounds + cues + names


for file_name, build in (("sound.xgs", global_settings),
                         ("Wave Bank.xwb", wave_bank),
                         ("Sound Bank.xsb", sound_bank)):
    with open(os.path.join(OUT, file_name), "wb") as f:
        f.write(build())
