-- Stand-in for the host's region database: the land table that FetchParcelNameFromRegionDb reads.
CREATE TABLE IF NOT EXISTS land (
    UUID VARCHAR(36) NOT NULL PRIMARY KEY,
    Name VARCHAR(255)
);
